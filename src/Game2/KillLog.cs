using System.Collections.Generic;
using Falcon.Targeting;

namespace Falcon.Game2
{
    /// <summary>
    /// Kills counted by target type, kept in the player profile.
    /// </summary>
    public class KillLog
    {
        /// <summary>
        /// Number of kills of each type.
        /// </summary>
        public Dictionary<TargetType, int> Kills = new Dictionary<TargetType, int>();

        /// <summary>
        /// Sum of all kills.
        /// </summary>
        public int TotalKills
        {
            get
            {
                int total = 0;
                foreach (int count in Kills.Values)
                {
                    total += count;
                }
                return total;
            }
        }

        /// <summary>
        /// Counts one kill of the given type.
        /// </summary>
        public void AddKill(TargetType type)
        {
            Kills.TryGetValue(type, out int count);
            Kills[type] = count + 1;
        }
    }
}
