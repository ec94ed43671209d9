/*
 * Records the outcome of one arena flight. The constructor sets only the starting ticket counts,
 * and EndMission later fills in the closing figures. The default values (100 tickets per side, 2
 * targets per side and 10 pilots) stay in place for any field the caller never sets. The target
 * name lists belong to this object, and EndMission copies the caller's names into them.
 */
using System.Collections.Generic;

namespace Falcon.Game2.Arena2
{
    public class ArenaFlightResults
    {
        public int TicketsRedBleed;
        public int TicketsBlueBleed;
        public int TicketsRedLosses;
        public int TicketsBlueLosses;

        public List<string> CapturedTargets = new List<string>();
        public List<string> LostTargets = new List<string>();

        public int BlueTargets = 2;
        public int RedTargets = 2;

        public int PilotsRemaining = 10;

        public int TicketsRedStart = 100;
        public int TicketsBlueStart = 100;
        public int TicketsRedEnd = 100;
        public int TicketsBlueEnd = 100;

        public FlightResults Flight = new FlightResults();

        /// <summary>
        /// Only the start counts are taken here, so TicketsBlueEnd and TicketsRedEnd read 100 until
        /// EndMission runs.
        /// </summary>
        public ArenaFlightResults(int ticketsBlueStart, int ticketsRedStart)
        {
            TicketsBlueStart = ticketsBlueStart;
            TicketsRedStart = ticketsRedStart;
        }

        public void EndMission(int pilotsRemaining,
                               int ticketsBlueBleed,
                               int ticketsRedBleed,
                               int ticketsBlueLosses,
                               int ticketsRedLosses,
                               int ticketsBlueEnd,
                               int ticketsRedEnd,
                               List<string> capturedTargets,
                               List<string> lostTargets)
        {
            PilotsRemaining = pilotsRemaining;
            TicketsBlueEnd = ticketsBlueEnd;
            TicketsRedEnd = ticketsRedEnd;
            TicketsBlueBleed = ticketsBlueBleed;
            TicketsRedBleed = ticketsRedBleed;
            TicketsBlueLosses = ticketsBlueLosses;
            TicketsRedLosses = ticketsRedLosses;
            // Each list is cleared before AddRange, so calling EndMission again replaces the names
            // rather than appending. AddRange copies the elements, so later edits to the caller's
            // lists do not show here; a null list makes AddRange throw after Clear has already
            // emptied the list.
            CapturedTargets.Clear();
            CapturedTargets.AddRange(capturedTargets);
            LostTargets.Clear();
            LostTargets.AddRange(lostTargets);
        }
    }
}
