/*
 * Data handed to a logbook page. The base holds the index and whether the race is completed. The
 * race variant adds the race, its class and track, whether it is playable, its leaderboard and a
 * date string.
 */
using System.Collections.Generic;
using DRIVE.UI.Windows.Career.Definitions;
using DRIVE.UI.Windows.Career.Logbook.Leaderboards;

namespace DRIVE.UI.Windows.Career.Logbook.Pages.Data
{
    public class PageDetails
    {
        public int pageIndex;
        public bool completed;
    }

    public class RacePageDetails : PageDetails
    {
        public RaceDefinition race;
        public RaceClassDefinition raceClass;
        public RaceTrackDefinition raceTrack;
        public bool available;
        public List<LeaderboardEntry> leaderboardEntries;
        public string date;
    }
}
