using System.Text;

namespace Falcon.Game2.InstantAction
{
    /// <summary>
    /// Result of one quick mission: its type, the flight results and the mission's own score.
    /// </summary>
    public class InstantActionResults
    {
        public QuickMissionType MissionType;
        public bool IsComplete;
        public FlightResults Flight = new FlightResults();
        public DogfightResults Dogfight;
        public StrikeResults Strike;

        /// <summary>
        /// Starts a mission of the given type, clearing earlier results.
        /// </summary>
        public void StartMission(QuickMissionType missionType)
        {
            MissionType = missionType;
            IsComplete = false;
            Dogfight = null;
            Strike = null;
        }

        /// <summary>
        /// Ends the mission with the sortie's flight results.
        /// </summary>
        public void CompleteMission(FlightResults flightResults)
        {
            Flight = flightResults;
            IsComplete = true;
        }

        /// <summary>
        /// A readable summary of the mission.
        /// </summary>
        public override string ToString()
        {
            var text = new StringBuilder();
            text.AppendLine($"{MissionType} results{(IsComplete ? "" : " (not complete)")}");
            if (Dogfight != null)
                text.AppendLine(Dogfight.ToString());
            if (Strike != null)
                text.AppendLine(Strike.ToString());
            text.Append(Flight);
            return text.ToString();
        }
    }

    /// <summary>
    /// Dogfight score, counted in enemy wings.
    /// </summary>
    public class DogfightResults
    {
        public bool IsSuccess;
        public int EnemyFlights;
        public int EnemyFlightsDestroyed;

        public DogfightResults(bool isSuccess, int enemyFlights, int enemyFlightsDestroyed)
        {
            IsSuccess = isSuccess;
            EnemyFlights = enemyFlights;
            EnemyFlightsDestroyed = enemyFlightsDestroyed;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return $"Dogfight {(IsSuccess ? "won" : "lost")}: {EnemyFlightsDestroyed}/{EnemyFlights} enemy wings destroyed";
        }
    }

    /// <summary>
    /// Strike score, counted in critical buildings.
    /// </summary>
    public class StrikeResults
    {
        public int CriticalTargets;
        public int CriticalTargetsDestroyed;
        public bool IsSuccess;

        public StrikeResults(int criticalTargets, int criticalTargetsDestroyed, bool isSuccess)
        {
            CriticalTargets = criticalTargets;
            CriticalTargetsDestroyed = criticalTargetsDestroyed;
            IsSuccess = isSuccess;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return $"Strike {(IsSuccess ? "succeeded" : "failed")}: {CriticalTargetsDestroyed}/{CriticalTargets} critical buildings destroyed";
        }
    }
}
