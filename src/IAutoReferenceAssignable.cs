/*
 * Declares a single parameterless method, AutoAssignReferences, for implementing types to provide.
 */
namespace Falcon
{
    public interface IAutoReferenceAssignable
    {
        void AutoAssignReferences();
    }
}
