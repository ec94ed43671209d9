namespace Falcon.Game2.Arena2
{
    /// <summary>
    /// What a ground group leader does with its group. Read from arena data by name.
    /// </summary>
    public enum StrategicMission
    {
        None,
        Attack,
        Defend,
        DefendAA,
        Capture
    }
}
