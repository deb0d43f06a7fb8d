/*
 * Fills one logbook page with a text line summarizing its race, then runs Init on every
 * PageElement child so each decides its own visibility. It also offers the first visible element
 * for navigation.
 */
using System.Linq;
using DRIVE.CarSetups.Core;
using DRIVE.Managers;
using DRIVE.UI.Windows.Career.Logbook.Elements;
using DRIVE.UI.Windows.Career.Logbook.Pages.Data;
using UnityEngine;
using UnityEngine.UI;

namespace DRIVE.UI.Windows.Career.Logbook.Pages.Controllers
{
    public class PageController : MonoBehaviour
    {
        public int pageIndex;
        [SerializeField] private float decorations;
        private ClassType classType;

        public void Init(int index, RacePageDetails details, ClassType pageClassType, bool backPage)
        {
            pageIndex = index;
            classType = pageClassType;
            name = "Page " + index;
            // Null details leave the text empty. Every element is still initialized, and each
            // hides itself unless it is a Wishlist on a back page.
            GetComponent<Text>().text = details == null ? "" : $"{details.raceClass.classType} {details.race.name}: {details.raceTrack.trackPathDefinition.name} - {Status(details)}";
            foreach (var element in Elements()) element.Init(details, backPage, index);
        }

        private static string Status(RacePageDetails details)
        {
            if (!details.completed) return details.available ? "playable" : "locked";
            // A completed page needs a leaderboard entry named as the player; First throws when
            // none matches.
            var player = details.leaderboardEntries.First(e => e.name == CareerManager.GetPlayerName());
            // The time is the sum of the splits: splits of 12.3 and 15.1 at rank 1 give "P1
            // 27.40s".
            return $"completed, P{player.rank} {player.checkpointTimes.Sum():0.00}s";
        }

        public void UpdateDecorations(float value) => decorations = value;

        /// <summary>
        /// Returns the first active child in sibling order, or null when every element is hidden.
        /// </summary>
        public Selectable GetSelectableElement() => Elements().FirstOrDefault(e => e.gameObject.activeSelf);

        public ClassType GetRaceClassType() => classType;

        /// <summary>
        /// Every child must carry a PageElement. A child without one yields null here, and Init
        /// then throws on it.
        /// </summary>
        private PageElement[] Elements() => Enumerable.Range(0, transform.childCount).Select(i => transform.GetChild(i).GetComponent<PageElement>()).ToArray();
    }
}
