namespace Falcon.Targeting
{
    /// <summary>
    /// What kind of thing a target is. JSON data names the members, so renaming one breaks the
    /// data.
    /// </summary>
    public enum TargetType
    {
        Fighter,
        Attacker,
        Bomber,
        Armor,
        Vehicle,
        AAA,
        SAM,
        Ship,
        Structure
    }
}
