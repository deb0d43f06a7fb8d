using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DRIVE.CarSetups.Core;
using DRIVE.Managers;
using DRIVE.UI.Windows.Career.Logbook.Pages.Controllers;
using DRIVE.UI.Windows.Career.Logbook.Pages.Data;
using UnityEngine;

namespace DRIVE.UI.Windows.Career.Logbook
{
    public class LogbookPagesController : MonoBehaviour
    {
        [SerializeField] private PageController pagePrefab;
        [SerializeField] private List<PageController> pool = new List<PageController>();
        [SerializeField] private List<PageController> usedPages = new List<PageController>();

        public List<RacePageDetails> pageDetails = new List<RacePageDetails>();

        // A page per stage of the latest team's races, class by class; a page is available once the one before it is completed.
        public UniTask InitPagesDetails()
        {
            pageDetails.Clear();
            foreach (var raceClass in CareerManager.Get.LatestSelectedTeam.raceClasses)
            foreach (var race in raceClass.races)
            foreach (var track in race.tracks)
            {
                var result = CareerManager.Get.GetStageResult(race, track.trackPathDefinition);
                pageDetails.Add(new RacePageDetails
                {
                    pageIndex = pageDetails.Count, race = race, raceClass = raceClass, raceTrack = track, completed = result != null,
                    available = pageDetails.Count == 0 || pageDetails[^1].completed, leaderboardEntries = result?.entries, date = result?.date
                });
            }
            return UniTask.CompletedTask;
        }

        // A page already showing the index is reused; an index past the last page gives a blank page.
        public PageController GetPage(int index)
        {
            var page = usedPages.FirstOrDefault(p => p.pageIndex == index);
            if (page == null)
            {
                page = pool.Count > 0 ? pool[^1] : Instantiate(pagePrefab, transform);
                pool.Remove(page);
                usedPages.Add(page);
                ClassType classType = pageDetails[Mathf.Min(index, pageDetails.Count - 1)].raceClass.classType;
                // The book's back page (the last of the last spread) carries the wishlist element.
                page.Init(index, index < pageDetails.Count ? pageDetails[index] : null, classType, index == ((pageDetails.Count - 1) | 1));
            }
            page.gameObject.SetActive(true);
            return page;
        }

        public void ReleasePage(PageController page)
        {
            page.gameObject.SetActive(false);
            usedPages.Remove(page);
            pool.Add(page);
        }

        public void ReleasePages()
        {
            foreach (var page in usedPages.ToList()) ReleasePage(page);
        }

        public RacePageDetails GetPlayableRaceDetails() => pageDetails.FirstOrDefault(d => d.available && !d.completed) ?? pageDetails[^1];

        public RacePageDetails GetFirstClassTypePage(ClassType classType) => pageDetails.First(d => d.raceClass.classType == classType);
    }
}
