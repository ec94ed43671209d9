namespace Falcon.Vehicles
{
    /// <summary>
    /// Kind of a vehicle turret. Gun (zero, the value when the JSON omits Type) fires its barrels
    /// through Gun2; Launcher has no gun and only aims at its target.
    /// </summary>
    public enum VehicleTurretType
    {
        Gun,
        Launcher
    }
}
