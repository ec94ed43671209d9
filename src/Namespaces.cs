// Namespaces that the game's files import but whose types are not part of these scripts. Each
// holds one marker type so that the using directives resolve.

namespace Falcon.DataDriven
{
    /// <summary>
    /// Marks the data-driven namespace; it has no members.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

namespace Falcon.Levels
{
    /// <summary>
    /// Marks the levels namespace; it has no members.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

namespace Falcon.Game2.Levels
{
    /// <summary>
    /// Marks the game levels namespace; it has no members.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

namespace Falcon.Models
{
    /// <summary>
    /// Marks the models namespace; it has no members.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

namespace Falcon.Scenery
{
    /// <summary>
    /// Marks the scenery namespace; it has no members.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

namespace Falcon.HUD
{
    /// <summary>
    /// Marks the HUD namespace; it has no members.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

namespace Falcon.ControlsSystem
{
    /// <summary>
    /// Marks the controls-system namespace; it has no members.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

namespace Falcon.ControlsSystem.InputDeviceModes
{
    /// <summary>
    /// Marks the input-device-modes namespace; it has no members.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

namespace Falcon.MissionEditing
{
    /// <summary>
    /// Marks the mission-editing namespace; it has no members.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

namespace Falcon.Game2.DataModel
{
    /// <summary>
    /// Marks the data-model namespace; it has no members.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

namespace Falcon.Game2.Assignments
{
    /// <summary>
    /// Marks the assignments namespace; it has no members.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

namespace Falcon.Game2.Unity
{
    /// <summary>
    /// Marks the Unity-helpers namespace; it has no members.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

namespace Falcon.Targeting.Air
{
    /// <summary>
    /// Marks the air-targeting namespace; it has no members.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}
