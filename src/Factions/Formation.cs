using System.Collections.Generic;

namespace Falcon.Factions
{
    /// <summary>
    /// A named set of vehicle groups that spawn together.
    /// </summary>
    public class Formation
    {
        /// <summary>
        /// Full name used to look the formation up, e.g. "Armor Platoon".
        /// </summary>
        public string Name = "";

        /// <summary>
        /// Short label given to the spawned group, e.g. "ARM".
        /// </summary>
        public string ShortName = "";

        /// <summary>
        /// The groups, the first one leading.
        /// </summary>
        public List<FormationElement> Groups = new List<FormationElement>();
    }

    /// <summary>
    /// One group of a formation: Count vehicles of type Unit.
    /// </summary>
    public class FormationElement
    {
        /// <summary>
        /// Vehicle type name from the vehicle data, e.g. "M60A1".
        /// </summary>
        public string Unit = "M60A1";

        /// <summary>
        /// Number of vehicles in the group.
        /// </summary>
        public int Count = 1;
    }
}
