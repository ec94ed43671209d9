namespace Falcon.Stores
{
    /// <summary>
    /// How a store finds its target. None (0) is what stores without a Guidance section get.
    /// </summary>
    public enum GuidanceType
    {
        None,
        Infrared,
        SemiActiveRadar,
        Laser,
        Command
    }

    /// <summary>
    /// Kind of store. Only Munition counts as a weapon, so the non-weapon kinds come first and a
    /// store without a StoreType is not a weapon.
    /// </summary>
    public enum StoreType
    {
        FuelTank,
        Pod,
        Munition
    }

    /// <summary>
    /// How a warhead goes off. Impact (0) is what warheads without a Fuze get.
    /// </summary>
    public enum FuzeType
    {
        Impact,
        Airburst,
        Proximity
    }

    /// <summary>
    /// Guidance law of a seeker: straight at the target, or toward the intercept point.
    /// </summary>
    public enum Navigation
    {
        Pursuit,
        Proportional
    }

    /// <summary>
    /// Something that mounts on a parent transform: a store on a launcher, or a launcher on a station.
    /// </summary>
    public interface IAttachable
    {
        /// <summary>True when the object has a separate attach point for hardpoints.</summary>
        bool HasHardpointAttach { get; }

        /// <summary>Parents the object so that its attach point sits on the parent's origin.</summary>
        void AttachToParent(UnityEngine.Transform parent);

        /// <summary>Parents the object by its hardpoint attach point.</summary>
        void AttachToHardpointParent(UnityEngine.Transform parent);
    }
}
