/*
 * Writes the home art caption: the latest team's biome, then ", " and the latest race unless the
 * race equals the empty string.
 */
using DRIVE.Managers;
using DRIVE.UI.Core;
using UnityEngine.UI;

namespace DRIVE.UI.Windows
{
    public class HomeWindow : ScreenSingleton<HomeWindow>
    {
        public void UpdateArtController()
        {
            var race = CareerManager.Get.LatestSelectedRace;
            GetComponent<Text>().text = $"{CareerManager.Get.LatestSelectedTeam.biomeType} art" + (race == "" ? "" : ", " + race);
        }
    }
}
