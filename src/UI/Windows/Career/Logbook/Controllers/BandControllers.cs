/*
 * Two logbook text bands: one shows a track class as "Class " plus the class type, the other shows
 * the career manager's latest selected team with its biome.
 */
using DRIVE.CarSetups.Core;
using DRIVE.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace DRIVE.UI.Windows.Career.Logbook.Controllers
{
    public class TrackClassBandController : MonoBehaviour
    {
        public void UpdateBand(ClassType classType) => GetComponent<Text>().text = "Class " + classType;
    }

    public class TeamBandController : MonoBehaviour
    {
        public void UpdateBand()
        {
            var team = CareerManager.Get.LatestSelectedTeam;
            GetComponent<Text>().text = $"{team.name} - {team.biomeType}";
        }
    }
}
