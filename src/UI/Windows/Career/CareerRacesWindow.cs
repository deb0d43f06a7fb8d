/*
 * Runs the career logbook screen for the latest selected team: it shows a two-page spread of race
 * pages and lets the player flip pages, switch race class, open photo, leaderboard, reward and
 * wishlist popups, and start the playable race. Flow subscribes to controller changes, shows the
 * window, awaits the tutorial popup, registers the event handlers, builds the class selectors and
 * page content, then runs the event loop until it ends and tears everything down. The leftPage and
 * rightPage fields hold the open spread; rendering, focus, car-key display and the select button
 * all read them, so anything that reads them must run after RefreshUI or a flip has set them.
 * playableRacePageDetails caches the race that can be played next and drives the car visuals and
 * the race-start event.
 */
using Cysharp.Threading.Tasks;
using DRIVE.CarSetups.Core;
using DRIVE.Managers;
using DRIVE.Metagame.Core;
using DRIVE.Metagame.Events;
using DRIVE.UI.Navigation.Glyphs.Core;
using DRIVE.UI.Navigation.Glyphs.Core.Enums;
using DRIVE.UI.Popups;
using DRIVE.UI.Windows.Career.Definitions;
using DRIVE.UI.Windows.Career.Logbook;
using DRIVE.UI.Windows.Career.Logbook.Controllers;
using DRIVE.UI.Windows.Career.Logbook.Elements;
using DRIVE.UI.Windows.Career.Logbook.Pages;
using DRIVE.UI.Windows.Career.Logbook.Pages.Controllers;
using DRIVE.UI.Windows.Career.Logbook.Pages.Data;
using DRIVE.Utils;
using DRIVE.Utils.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Linq;
using System.Collections.Generic;
using DRIVE.UI.Core;
using DRIVE.StoreSDKWrapper;
using DRIVE.StoreSDKWrapper.Core;

namespace DRIVE.UI.Windows.Career
{
    public class CareerRacesWindow : ScreenSingleton<CareerRacesWindow, VoidC>
    {
        [SerializeField] private Window3DElementsAnimator logbook3dContent;
        [SerializeField] private LogbookPagesController pagesController;
        /// <summary>
        /// Filled by index alongside the selected team's raceClasses in InitClassSelectors, so it
        /// needs at least as many entries as the team has classes, or the indexing there throws.
        /// </summary>
        [SerializeField] private List<PageClassSelector> classSelectors = new List<PageClassSelector>();
        [SerializeField] private LogbookStaticPageRenderer leftPageStaticRenderer;
        [SerializeField] private LogbookStaticPageRenderer rightPageStaticRenderer;
        [SerializeField] private LogbookDynamicPageRenderer dynamicPageRenderer;
        [SerializeField] private TrackClassBandController classBandController;
        [SerializeField] private TeamBandController teamBandController;
        [SerializeField] private CarKeysElement carKeysElement;
        /// <summary>
        /// Separate from carKeysElement: this one only has its visuals set to the playable car's
        /// colour and class, while carKeysElement is played, reset and hidden as pages change.
        /// </summary>
        [SerializeField] private CarKeysElement carKeysBackgroundElement;
        [SerializeField] private CarHolderElement carHolderElement;

        private TeamDefinition selectedTeamDefinition;
        /// <summary>
        /// Set from pagesController.GetPlayableRaceDetails in InitLogbookContent and
        /// SelectRaceAndClass; read after the loop ends and by the select button callback, so it
        /// must be set before either runs.
        /// </summary>
        private RacePageDetails playableRacePageDetails;
        /// <summary>
        /// Selector whose highlight animation is on; swapped when a class is chosen and whenever
        /// the right page's class differs from it. Stays null if no selector matches the latest
        /// selected class.
        /// </summary>
        private PageClassSelector currentPageClass;
        private PageController leftPage;
        private PageController rightPage;
        /// <summary>
        /// Enabled for mouse input and disabled for controller navigation and while popups are
        /// open.
        /// </summary>
        private PageRaycastMapper pageRaycastMapper;

        private void Awake()
        {
            Insta.Init(this);

            // Fetched from the same GameObject; the handlers and OnShow/OnFinish toggle it without
            // null checks, so the component must be present.
            pageRaycastMapper = GetComponent<PageRaycastMapper>();
        }

        public async UniTask Flow()
        {
            // Removed again as Flow's last step, so a controller switch re-runs focus and car-key
            // logic only while the window's loop is running.
            RewiredGlyphManager.ControllerChanged += SetSelectableElement;
            BottomBar.southButton.Disable();
            CarPreviewRenderManager.Get.CustomUpdateLookAt(CarPreviewCameraPositionType.Career);
            Show(true);
            await TutorialChampionshipsPopup.Get.Flow();
            EventLoop eventLoop = new EventLoop("Career Races Window", this);
            // Read once per Flow; class selectors, the achievement check and the biome lookup all
            // use this team.
            selectedTeamDefinition = CareerManager.Get.LatestSelectedTeam;
            InitializeHandlers(eventLoop);
            InitClassSelectors();
            await RefreshUI();
            // Must follow RefreshUI, which is what sets leftPage and rightPage; each page gets its
            // own Random.value in the range 0 to 1.
            leftPage.UpdateDecorations(Random.value);
            rightPage.UpdateDecorations(Random.value);
            
            try
            {
                // Checks the last race of the team's last class. Last() throws on an empty list,
                // and the catch turns that into a logged error instead of ending Flow.
                CheckCompletionAchievements(selectedTeamDefinition.raceClasses.Last()?.races.Last());
            }
            catch
            {
                Debug.LogError("Couldn't check completion achievements");
            }
            
            // Returns when the loop ends. The lines below then show the playable race's car on the
            // holder, so playableRacePageDetails must be non-null by this point.
            await controller.RunLoop(eventLoop);
            carKeysElement.Reset(false);
            carHolderElement.InitFromCarSetup(playableRacePageDetails.race.raceCarSetup, playableRacePageDetails.raceClass.classType, false);
            carKeysBackgroundElement.SetVisuals(playableRacePageDetails.race.raceCarSetup.iconColor, playableRacePageDetails.raceClass.classType);
            HomeWindow.Get.UpdateArtController();
            pagesController.ReleasePages();
            Hide(true);
            RewiredGlyphManager.ControllerChanged -= SetSelectableElement;
        }

        protected override void InitializeHandlers(EventLoop eventLoop)
        {
            // Each handler below disables the south button first. Popup handlers also turn off
            // page raycasting while the popup is open. Afterwards, every handler rebuilds the
            // bars, the select button and the focus.
            base.InitializeHandlers(eventLoop);

            eventLoop.AddHandler<FlipToPageEvent>(async (e) =>
            {
                // Out-of-range targets are ignored; with six page details, a target of 6 does
                // nothing. Only the left index is checked here.
                if (e.nextLeftPage < 0 || e.nextLeftPage >= pagesController.pageDetails.Count) return;
                carKeysElement.Reset(false);
                // Keeps the old spread so it can be hidden, used to pick the flip direction, and
                // released after the fields move to the new pages.
                var oldPages = (leftPage, rightPage);
                leftPage = pagesController.GetPage(e.nextLeftPage);
                rightPage = pagesController.GetPage(e.nextLeftPage + 1);
                // Old pages are deactivated before the new ones are activated, so a page object
                // that belongs to both spreads ends up active.
                oldPages.Item1.gameObject.SetActive(false);
                oldPages.Item2.gameObject.SetActive(false);
                leftPage.gameObject.SetActive(true);
                rightPage.gameObject.SetActive(true);
                // A larger old left index means the player is moving back. For example, going from
                // spread 4/5 to 0/1 gives 4 > 0, so old page 4 turns left-to-right. An equal or
                // smaller index takes the right-to-left path, using the old right page.
                if (oldPages.Item1.pageIndex > e.nextLeftPage)
                    await FlipPagesLeftToRight(oldPages.Item1);
                else
                    await FlipPagesRightToLeft(oldPages.Item2);
                // Only pages still inactive are handed back, so a page reused by the new spread is
                // kept.
                ReleaseInactivePage(oldPages.Item1);
                ReleaseInactivePage(oldPages.Item2);
                SetSelectableElement();
            });

            eventLoop.AddHandler<ChooseRaceEvent>(async (e) =>
            {
                // The race comes from pagesController's playable details, not from the event. The
                // event's details are only used for the reward check after the race.
                SelectRaceAndClass();
                // StartRace releases the pages, so RefreshUI must run afterwards to rebuild the
                // spread before focus is set.
                await StartRace();
                await CheckRaceStatusAndUnlockRewards(e.racePageDetails);
                await RefreshUI();
                SetSelectableElement();
            });

            eventLoop.AddHandler<ChooseRaceClassEvent>(async (e) =>
            {
                // Choosing the class that is already current does nothing, which avoids redundant
                // flips and animations.
                if (currentPageClass != e.selector)
                {
                    currentPageClass.PlaySelectedAnimation(false);
                    BottomBar.southButton.Disable();
                    CareerManager.Get.SelectRaceClass(e.selector.raceClassDefinition);
                    currentPageClass = e.selector;
                    // Flips to the playable race if it belongs to this class, otherwise to the
                    // class's first page. See SkipToClass.
                    SkipToClass(currentPageClass.raceClassDefinition.classType);
                    RefreshBarsVisibility();
                    InitializeSelectButton();
                    SetSelectableElement();
                }
            });

            eventLoop.AddHandler<ViewPhotoEvent>(async (e) =>
            {
                BottomBar.southButton.Disable();
                pageRaycastMapper.isEnabled = false;
                await ViewPhotoPopup.Get.Flow(e.dateText, e.photoSprite);
                pageRaycastMapper.isEnabled = true;
                RefreshBarsVisibility();
                InitializeSelectButton();
                SetSelectableElement();
                // Runs after SetSelectableElement, so focus returns to the element that opened the
                // popup in place of the default pick. Both the selectable and its GameObject are
                // checked first.
                if (e.selectable != null && e.selectable.gameObject != null)
                {
                    EventSystem.current.SetSelectedGameObject(e.selectable.gameObject);
                }
            });

            eventLoop.AddHandler<ShowCarRewardEvent>(async (e) =>
            {
                BottomBar.southButton.Disable();
                // Unlocks the reward directly, without switching page raycasting off as the popup
                // handlers do.
                await e.racePageDetails.raceTrack.reward.UnlockReward();
                RefreshBarsVisibility();
                InitializeSelectButton();
                SetSelectableElement();
                if (e.selectable != null && e.selectable.gameObject != null)
                {
                    EventSystem.current.SetSelectedGameObject(e.selectable.gameObject);
                }
            });
            
            eventLoop.AddHandler<ViewTrackLeaderboardEvent>(async (e) =>
            {
                BottomBar.southButton.Disable();
                pageRaycastMapper.isEnabled = false;
                var leaderboardEntries = e.racePageDetails.leaderboardEntries;
                // With no entries, no popup opens, but raycasting, bars, button and focus are
                // still restored below.
                if (leaderboardEntries != null && leaderboardEntries.Count > 0)
                {
                    // Sorts ascending by rank into a new list, so rank 1 is passed to the popup
                    // first.
                    var leaderboardEntryList = leaderboardEntries.OrderBy(leaderboardEntry => leaderboardEntry.rank).ToList();
                    await LeaderboardPopup.Get.Flow(leaderboardEntryList, e.racePageDetails.raceClass.classType);
                }
                pageRaycastMapper.isEnabled = true;
                RefreshBarsVisibility();
                InitializeSelectButton();
                SetSelectableElement();
                if (e.selectable != null && e.selectable.gameObject != null)
                {
                    EventSystem.current.SetSelectedGameObject(e.selectable.gameObject);
                }
            });
            
            eventLoop.AddHandler<ViewRaceLeaderboardEvent>(async (e) =>
            {
                BottomBar.southButton.Disable();
                pageRaycastMapper.isEnabled = false;
                // Uses the race's local leaderboard as returned, with no sorting or empty check
                // here.
                await LeaderboardPopup.Get.Flow(e.race.GetRaceLocalLeaderboard(), e.classType);
                pageRaycastMapper.isEnabled = true;
                RefreshBarsVisibility();
                InitializeSelectButton();
                SetSelectableElement();
                if (e.selectable != null && e.selectable.gameObject != null)
                {
                    EventSystem.current.SetSelectedGameObject(e.selectable.gameObject);
                }
            });

            eventLoop.AddHandler<OpenWishlistNowPopupEvent>(async (e) =>
            {
                BottomBar.southButton.Disable();
                pageRaycastMapper.isEnabled = false;
                // Unlike the other popup handlers, focus is not returned to a source element
                // afterwards.
                await WishlistNowPopup.Get.Flow();
                pageRaycastMapper.isEnabled = true;
                RefreshBarsVisibility();
                InitializeSelectButton();
                SetSelectableElement();
            });
        }

        /// <summary>
        /// Forward turn. The static right renderer shows the new right page underneath while the
        /// dynamic renderer animates the old right page onto the new left one. Once the animation
        /// finishes, the static left renderer takes over the new left page.
        /// </summary>
        private async UniTask FlipPagesRightToLeft(PageController oldRightPage)
        {
            rightPageStaticRenderer.UpdateRenderer(rightPage, null);
            await dynamicPageRenderer.FlipPageRightToLeft(oldRightPage, leftPage);
            leftPageStaticRenderer.UpdateRenderer(null, leftPage);
        }

        /// <summary>
        /// Backward turn, the mirror of FlipPagesRightToLeft: the new left page is drawn first, the
        /// old left page turns over onto the new right, then the right side is redrawn.
        /// </summary>
        private async UniTask FlipPagesLeftToRight(PageController oldLeftPage)
        {
            leftPageStaticRenderer.UpdateRenderer(null, leftPage);
            await dynamicPageRenderer.FlipPageLeftToRight(rightPage, oldLeftPage);
            rightPageStaticRenderer.UpdateRenderer(rightPage, null);
        }

        private void ReleaseInactivePage(PageController page)
        {
            if (!page.gameObject.activeSelf) pagesController.ReleasePage(page);
        }

        public void SetSelectEvent(UnityAction action)
        {
            // Binds the south button with the "button.select" label key, replacing whatever action
            // it had.
            BottomBar.southButton.Init(action, "button.select");
        }
        
        private void SelectRaceAndClass()
        {
            playableRacePageDetails = pagesController.GetPlayableRaceDetails();
            CareerManager.Get.SelectRace(playableRacePageDetails.race);
            CareerManager.Get.SelectRaceClass(playableRacePageDetails.raceClass);
        }

        /// <summary>
        /// Disables input, hides the logbook, releases its pages, then awaits the loading window's
        /// career flow for the chosen race. It restores the home art, camera and fog afterwards and
        /// shows the window without a transition. The caller must rebuild the pages, since they
        /// were released.
        /// </summary>
        private async UniTask StartRace()
        {
            DisableButtons();
            logbook3dContent.Hide();
            pagesController.ReleasePages();
            await GameLoadingWindow.Get.CareerFlowSingle(playableRacePageDetails);
            HomeWindow.Get.UpdateArtController();
            CarPreviewRenderManager.Get.CustomUpdateLookAt(CarPreviewCameraPositionType.Career);
            RenderSettings.fog = false;
            Show(false);
        }

        private void DisableButtons()
        {
            BottomBar.southButton.Disable();
            TopBar.eastButton.Disable();
            carKeysElement.Reset(false);
            // OnFinish sets the same value and OnShow clears it to empty, so submit is mapped
            // while the logbook is not showing.
            RewiredGlyphManager.Get.InputModule.submitButton = "Submit";
        }

        private async UniTask CheckRaceStatusAndUnlockRewards(RacePageDetails racePageDetails)
        {
            // Looks up the event's track status within the cached playable race and unlocks that
            // track's reward only when the status is Completed.
            if (playableRacePageDetails.race.GetRallyTrackStatus(racePageDetails.raceTrack.trackPathDefinition) == RaceDefinition.RaceTrackStatus.Completed)
            {       
                await racePageDetails.raceTrack.reward.UnlockReward();
            }
        }

        private async UniTask RefreshUI()
        {
            // Waits until the LastPostLateUpdate point of the player loop before rebuilding the
            // pages.
            await UniTask.Yield(PlayerLoopTiming.LastPostLateUpdate);
            // Sets leftPage, rightPage and playableRacePageDetails; every step below depends on
            // them.
            await InitLogbookContent();
            CarPreviewRenderManager.Get.CustomUpdateLookAt(CarPreviewCameraPositionType.Career);
            SetSelectableElement();
            RefreshBarsVisibility();
            InitializeSelectButton();
        }

        private void InitializeSelectButton()
        {
            // Captured when the button is initialised, not when it is pressed, so it reflects the
            // playable race as of this call.
            RacePageDetails detailsPage = pagesController.GetPlayableRaceDetails();
            // Prefers the left page's selectable and falls back to the right page's.
            Selectable selectableElement = leftPage.GetSelectableElement() == null ? rightPage.GetSelectableElement() : leftPage.GetSelectableElement();
            if (selectableElement != null)
            {
                EventSystem.current.SetSelectedGameObject(selectableElement.gameObject);
            }
            BottomBar.southButton.Init(()=>
            {
                // If the playable race is on the open spread, pressing raises ChooseRaceEvent, but
                // only when that race is available and not completed. Otherwise it flips to the
                // spread holding the race; for example, a playable page 7 seen from spread 4/5
                // leads to spread 6/7.
                if (leftPage.pageIndex == detailsPage.pageIndex || rightPage.pageIndex == detailsPage.pageIndex)
                {
                    if (!detailsPage.completed && detailsPage.available)
                    {
                        controller.RaiseEvent(new ChooseRaceEvent(playableRacePageDetails));
                    }
                }
                else
                {
                    SkipToPage();
                }
            }, "button.drive");
        }
        public override void OnShow(bool playTransition)
        {
            base.OnShow(playTransition);
            // If the 3D content is already active, its Show animation plays; otherwise it is only
            // activated.
            if (logbook3dContent.gameObject.activeSelf) logbook3dContent.Show();
            else logbook3dContent.gameObject.SetActive(true);
            pageRaycastMapper.isEnabled = true;
            RewiredGlyphManager.Get.InputModule.submitButton = "";
        }

        private void CheckCompletionAchievements(RaceDefinition raceDefinition)
        {
            // Does nothing unless a last race exists and its rally status is Completed.
            if (raceDefinition == null) return;
            if (raceDefinition.GetRallyRaceStatus() != RaceDefinition.RaceTrackStatus.Completed) return;
            // Maps four team biomes to their championship-completed stat; any other biome yields
            // null.
            var championshipCompleted = selectedTeamDefinition.biomeType switch
            {
                BiomesManager.BiomeEnum.Holzberg => StatsConfigs.ChampionshipCompletedBenzin,
                BiomesManager.BiomeEnum.Revontuli => StatsConfigs.ChampionshipCompletedNorthern,
                BiomesManager.BiomeEnum.DryCrumbs => StatsConfigs.ChampionshipCompletedGassol,
                BiomesManager.BiomeEnum.VinhVang => StatsConfigs.ChampionshipCompletedSteel,
                _ => null
            };

            int currentStatValue = StoreManager.Get.GetStatValue(championshipCompleted);
            
            // If the achievement is already completed, nothing else is needed
            if (currentStatValue == 1)
                return;
            
            // A stat value of 1 already counts as done, so the increment runs only for other
            // values.
            StoreManager.Get.IncrementStatValue(championshipCompleted);
        }

        public override void OnFinish(bool playTransition)
        {
            base.OnFinish(playTransition);
            // Undoes OnShow: hides the 3D content, stops page raycasting and restores the submit
            // button name.
            logbook3dContent.Hide();
            pageRaycastMapper.isEnabled = false;
            RewiredGlyphManager.Get.InputModule.submitButton = "Submit";
        }

        private void InitClassSelectors()
        {
            var raceClasses = selectedTeamDefinition.raceClasses;
            // Selector i gets the team's class i; any extra selectors are not initialised here.
            for (int i = 0; i < raceClasses.Count; ++i) classSelectors[i].Init(raceClasses[i], selectedTeamDefinition);
            
            // Matches by id against CareerManager's latest selected class; with no match, no
            // highlight is played and currentPageClass is null.
            currentPageClass = classSelectors.FirstOrDefault(c => c.raceClassDefinition.id == CareerManager.Get.LatestSelectedRaceClass.id);
            if (currentPageClass != null) currentPageClass.PlaySelectedAnimation(true);
            teamBandController.UpdateBand();
        }

        private async UniTask InitLogbookContent()
        {
            // Page details must exist before the starting spread can be chosen; the static
            // renderers, the playable race and the class band depend on that spread.
            await pagesController.InitPagesDetails();
            InitializeStartingPages();
            leftPageStaticRenderer.UpdateRenderer(null, leftPage);
            rightPageStaticRenderer.UpdateRenderer(rightPage, null);
            playableRacePageDetails = pagesController.GetPlayableRaceDetails();
            classBandController.UpdateBand(playableRacePageDetails.raceClass.classType);
        }
        private void InitializeStartingPages()
        {
            // Opens at the first uncompleted page, or at the last page when every page is
            // completed. An empty list makes Last() throw.
            PageDetails pageDetails = pagesController.pageDetails.FirstOrDefault(d => !d.completed) ?? pagesController.pageDetails.Last();
            // Rounds down to an even left index: page 5 gives spread 4/5, and page 4 gives spread
            // 4/5 as well.
            int index = pageDetails.pageIndex % 2 == 0 ? pageDetails.pageIndex : pageDetails.pageIndex - 1;
            leftPage = pagesController.GetPage(index);
            rightPage = pagesController.GetPage(index + 1);
        }

        private void SetSelectableElement()
        {
            // Focus first; then the car keys are placed by whether the playable race is on the
            // open spread, and the class selector is synced to the right page's class.
            InternalSetSelectableElement();
            var pageRaceDetail = pagesController.GetPlayableRaceDetails();
            ClassType nextClassType = rightPage.GetRaceClassType();
            if (leftPage.pageIndex == pageRaceDetail.pageIndex || rightPage.pageIndex == pageRaceDetail.pageIndex)
            {
                var carSetup = playableRacePageDetails.race.raceCarSetup;
                var classType = playableRacePageDetails.raceClass.classType;
                // An even page index is a left page, so the keys play on the left side for page 6
                // and on the right side for page 7.
                carKeysElement.Play(pageRaceDetail.pageIndex % 2 == 0, carSetup.iconColor, classType);
                carHolderElement.InitFromCarSetup(carSetup, classType, false);
                carKeysBackgroundElement.SetVisuals(carSetup.iconColor, classType);
            }
            else
            {
                carKeysElement.Reset(true);
            }

            // A completed playable race hides the keys even after Play has run above.
            if (pageRaceDetail.completed) carKeysElement.Hide();
            // Follows the right page's class, so at a spread that straddles two classes, the band
            // and the selector take the class of the right-hand page.
            if (currentPageClass.raceClassDefinition.classType != nextClassType)
            {
                classBandController.UpdateBand(nextClassType);
                currentPageClass.PlaySelectedAnimation(false);
                currentPageClass = classSelectors.FirstOrDefault(c => c.raceClassDefinition.classType == rightPage.GetRaceClassType());
                if (currentPageClass != null) currentPageClass.PlaySelectedAnimation(true);
            }
        }

        private void InternalSetSelectableElement()
        {
            HardwareDefinition hardwareDefinition = RewiredGlyphManager.Get.GetLastActiveController();
            
            // Mouse or no active controller: page raycasting is turned on and focus is left alone.
            if (hardwareDefinition == HardwareDefinition.Mouse || hardwareDefinition == HardwareDefinition.None)
            {
                pageRaycastMapper.isEnabled = true;
                return;
            }
            
            pageRaycastMapper.isEnabled = false;

            var racePageDetails = pagesController.GetPlayableRaceDetails();
            // Both arms prefer the left page's selectable. The first compares with Unity's
            // overloaded == null, which also treats destroyed objects as null, while the second
            // uses ??, which only checks for a true null reference.
            Selectable selectable = racePageDetails is { } && (racePageDetails.pageIndex == leftPage.pageIndex || racePageDetails.pageIndex == rightPage.pageIndex) 
                ? leftPage.GetSelectableElement() == null ? rightPage.GetSelectableElement() : leftPage.GetSelectableElement()
                : leftPage.GetSelectableElement() ?? rightPage.GetSelectableElement();
            if (selectable != null)
            {
                EventSystem.current.SetSelectedGameObject(selectable.gameObject);
            }
        }

        public PageController GetLeftPage() => leftPage;
        public PageController GetRightPage() => rightPage;

        private async void SkipToPage()
        {
            var racePageDetails = pagesController.GetPlayableRaceDetails();
            // Rounds the playable race's page down to the even left index of its spread, for
            // example 9 to 8, and raises a flip to it.
            int index = racePageDetails.pageIndex % 2 == 0 ? racePageDetails.pageIndex : racePageDetails.pageIndex - 1;
            controller.RaiseEvent(new FlipToPageEvent(index));
        }

        private void SkipToClass(ClassType classType)
        {
            PageDetails pageDetails = pagesController.GetPlayableRaceDetails();
            // When the chosen class is the cached playable race's class, it targets the playable
            // race page; otherwise it targets the first page of the chosen class.
            if (playableRacePageDetails.raceClass.classType != classType)
            {
                pageDetails = pagesController.GetFirstClassTypePage(classType);
            }
            // Same even rounding as SkipToPage: a class starting on page 9 flips to spread 8/9.
            // The flip is enqueued rather than raised.
            int index = pageDetails.pageIndex % 2 == 0 ? pageDetails.pageIndex : pageDetails.pageIndex - 1;
            controller.EnqueueEvent(new FlipToPageEvent(index));
        }

        public class ChooseRaceClassEvent : IEvent
        {
            /// <summary>
            /// The selector the player picked; compared by reference with currentPageClass in the
            /// handler.
            /// </summary>
            public readonly PageClassSelector selector;

            public ChooseRaceClassEvent(PageClassSelector pageClassSelector)
            {
                selector = pageClassSelector;
            }
        }

        public class ChooseRaceEvent : IEvent
        {
            /// <summary>
            /// Used only for the post-race reward check; the race that is started comes from
            /// pagesController.
            /// </summary>
            public readonly RacePageDetails racePageDetails;

            public ChooseRaceEvent(RacePageDetails targetRacePageDetails)
            {
                racePageDetails = targetRacePageDetails;
            }
        }
        
        public class ViewPhotoEvent : IEvent
        {
            public readonly string dateText;
            public readonly Sprite photoSprite;
            /// <summary>
            /// Element that gets focus back once the photo popup closes; may be null.
            /// </summary>
            public readonly Selectable selectable;
            
            public ViewPhotoEvent(string date, Sprite photo, Selectable targetSelectable)
            {
                dateText = date;
                photoSprite = photo;
                selectable = targetSelectable;
            }
        }
        
        public class ViewTrackLeaderboardEvent : IEvent
        {
            /// <summary>
            /// Supplies the leaderboard entries, which are sorted by rank before display, and the
            /// class type passed to the popup.
            /// </summary>
            public RacePageDetails racePageDetails;
            public Selectable selectable;

            public ViewTrackLeaderboardEvent(RacePageDetails pageDetails, Selectable targetSelectable)
            {
                racePageDetails = pageDetails;
                selectable = targetSelectable;
            }
        }
        
        public class ViewRaceLeaderboardEvent : IEvent
        {
            public RaceDefinition race;
            /// <summary>
            /// Class passed to the leaderboard popup together with the race's local leaderboard.
            /// </summary>
            public ClassType classType;
            public Selectable selectable;

            public ViewRaceLeaderboardEvent(RaceDefinition raceDefinition, ClassType raceClassType, Selectable targetSelectable)
            {
                race = raceDefinition;
                classType = raceClassType;
                selectable = targetSelectable;
            }
        }

        public class FlipToPageEvent : IEvent
        {
            /// <summary>
            /// Left page index of the target spread. The callers in this class pass even values,
            /// and the handler ignores values outside the page-details range.
            /// </summary>
            public readonly int nextLeftPage;
            public FlipToPageEvent(int leftPageIndex) => nextLeftPage = leftPageIndex;
        }
        
        public class ShowCarRewardEvent : IEvent
        {
            /// <summary>
            /// Its track's reward is unlocked directly by the handler.
            /// </summary>
            public RacePageDetails racePageDetails;
            public Selectable selectable;

            public ShowCarRewardEvent(RacePageDetails pageDetails, Selectable targetSelectable)
            {
                racePageDetails = pageDetails;
                selectable = targetSelectable;
            }
        }
    }
}
