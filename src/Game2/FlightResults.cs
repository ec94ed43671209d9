using System.Collections.Generic;
using System.Text;
using Falcon.Targeting;

namespace Falcon.Game2
{
    /// <summary>
    /// Outcome of one sortie: what happened to the player and the aircraft, its length, the
    /// flight events and the kill log.
    /// </summary>
    public class FlightResults
    {
        /// <summary>
        /// Who a kill log entry is credited to.
        /// </summary>
        public enum KillLogOwner
        {
            Player,
            Ally,
            Enemy
        }

        /// <summary>
        /// One kill log entry.
        /// </summary>
        public class DestroyedTarget
        {
            public string Name;
            public TargetType Type;
            public KillLogOwner Owner;
        }

        public float SecondsElapsed;
        public bool IsPlayerKilled;
        public bool IsAircraftLost;
        public bool IsAircraftDamaged;

        public List<DestroyedTarget> DestroyedTargets = new List<DestroyedTarget>();
        public List<FlightEvent> FlightEvents = new List<FlightEvent>();

        /// <summary>
        /// Adds a kill log entry.
        /// </summary>
        public void AddDestroyedTarget(string name, TargetType type, KillLogOwner owner)
        {
            DestroyedTargets.Add(new DestroyedTarget { Name = name, Type = type, Owner = owner });
        }

        /// <summary>
        /// Number of kill log entries credited to the owner.
        /// </summary>
        public int CountKills(KillLogOwner owner)
        {
            return DestroyedTargets.FindAll(x => x.Owner == owner).Count;
        }

        /// <summary>
        /// A readable summary: time, state of player and aircraft, and the kill log.
        /// </summary>
        public override string ToString()
        {
            var text = new StringBuilder();
            text.AppendLine($"Flight time: {SecondsElapsed:0.0} s");
            text.AppendLine($"Player killed: {IsPlayerKilled}, aircraft lost: {IsAircraftLost}, aircraft damaged: {IsAircraftDamaged}");
            text.AppendLine($"Kills: Player {CountKills(KillLogOwner.Player)}, Ally {CountKills(KillLogOwner.Ally)}, Enemy {CountKills(KillLogOwner.Enemy)}");
            foreach (DestroyedTarget target in DestroyedTargets)
                text.AppendLine($"  [{target.Owner}] {target.Name} ({target.Type})");
            return text.ToString().TrimEnd();
        }
    }
}
