/*
 * Interactive logbook pieces. Class selectors and page elements are buttons whose clicks raise
 * events on a bound controller. Once either is selected from a device other than the mouse, it
 * hands its own click to the window's south button through HandToSouthButton. A page element picks
 * its event from its serialized type and decides from the details passed to Init whether it is
 * visible. The car keys and car holder elements only write text.
 */
using DRIVE.CarSetups.Core;
using DRIVE.CarSetups.Definitions;
using DRIVE.Metagame.Core;
using DRIVE.Metagame.Events;
using DRIVE.UI.Navigation.Glyphs.Core;
using DRIVE.UI.Navigation.Glyphs.Core.Enums;
using DRIVE.UI.Windows.Career.Definitions;
using DRIVE.UI.Windows.Career.Logbook.Pages.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static DRIVE.UI.Windows.Career.CareerRacesWindow;

namespace DRIVE.UI.Windows.Career.Logbook.Elements
{
    public class PageClassSelector : Button, ISelectHandler
    {
        public RaceClassDefinition raceClassDefinition;
        [SerializeField] private string label;
        [InstaBind] private Controller controller;

        private void Awake()
        {
            Insta.Init(this);
            // The controller field is read when the click happens, not when the listener is added,
            // so it must be bound by then.
            onClick.AddListener(() => controller.RaiseEvent(new ChooseRaceClassEvent(this)));
        }

        public void Init(RaceClassDefinition raceClass, TeamDefinition team)
        {
            raceClassDefinition = raceClass;
            // The label joins the team's biome and the class type. PlaySelectedAnimation(false)
            // then shows it plain; when selected, it is wrapped in square brackets.
            label = $"{team.biomeType} {raceClass.classType}";
            PlaySelectedAnimation(false);
        }

        public void PlaySelectedAnimation(bool selected) => GetComponent<Text>().text = selected ? $"[{label}]" : label;

        public void OnSelect(BaseEventData eventData) => HandToSouthButton(this);

        // Off the mouse (the window's rule: Mouse or None clicks), the selected element's action goes on the south button.
        internal static void HandToSouthButton(Button selected)
        {
            HardwareDefinition hardware = RewiredGlyphManager.Get.GetLastActiveController();
            // Only other devices rebind the south button. With the mouse or no device recorded, it
            // is left as it was and pointer clicks act directly.
            if (hardware != HardwareDefinition.Mouse && hardware != HardwareDefinition.None) CareerRacesWindow.Get.SetSelectEvent(selected.onClick.Invoke);
        }
    }

    // A page's element: shown for the page's state, a click (or the south button once selected) raises its event.
    public class PageElement : Button, ISelectHandler
    {
        public enum ElementType { TrackLeaderboard, RaceLeaderboard, Photo, Reward, Wishlist }

        [SerializeField] private ElementType type;
        [SerializeField] private Sprite photo;
        [InstaBind] private Controller controller;
        private RacePageDetails details;

        private void Awake()
        {
            Insta.Init(this);
            // The switch runs on each click, so it uses the details from the latest Init. The
            // IEvent cast gives the arms a common type.
            onClick.AddListener(() => controller.RaiseEvent(type switch
            {
                ElementType.TrackLeaderboard => new ViewTrackLeaderboardEvent(details, this),
                ElementType.RaceLeaderboard => new ViewRaceLeaderboardEvent(details.race, details.raceClass.classType, this),
                ElementType.Photo => new ViewPhotoEvent(details.date, photo, this),
                ElementType.Reward => new ShowCarRewardEvent(details, this),
                _ => (IEvent)new OpenWishlistNowPopupEvent()
            }));
        }

        public void Init(RacePageDetails pageDetails, bool backPage, int pageIndex)
        {
            details = pageDetails;
            name = $"{type} {pageIndex}";
            // Arm order matters. Wishlist comes first, so it shows on back pages even without
            // details. Every other type is then hidden for null details before any arm reads them.
            // Photo and Reward fall to the last arm and show once the race is completed.
            gameObject.SetActive(type switch
            {
                ElementType.Wishlist => backPage,
                _ when details == null => false,
                ElementType.TrackLeaderboard => true,
                // The race leaderboard shows once its race has a stored stage result.
                ElementType.RaceLeaderboard => details.race.GetRallyRaceStatus() != RaceDefinition.RaceTrackStatus.NotStarted,
                _ => details.completed
            });
        }

        public void OnSelect(BaseEventData eventData) => PageClassSelector.HandToSouthButton(this);
    }

    public class CarKeysElement : MonoBehaviour
    {
        [SerializeField] private string keys;

        /// <summary>
        /// Each channel is scaled to 0..255, truncated and written as two hex digits, so the colour
        /// (1, 0.5, 0) gives #FF7F00. The text is also kept in keys so that Reset can restore it.
        /// </summary>
        public void SetVisuals(Color color, ClassType classType) => GetComponent<Text>().text = keys = $"{classType} keys #{(int)(color.r * 255):X2}{(int)(color.g * 255):X2}{(int)(color.b * 255):X2}";

        public void Play(bool leftPage, Color color, ClassType classType)
        {
            SetVisuals(color, classType);
            // Appends the page side to the text SetVisuals just wrote, while keys keeps the text
            // without it.
            GetComponent<Text>().text += leftPage ? " on the left page" : " on the right page";
        }

        public void Reset(bool playAnimation) => GetComponent<Text>().text = keys;

        /// <summary>
        /// Clears only the display; keys still holds the last text for Reset.
        /// </summary>
        public void Hide() => GetComponent<Text>().text = "";
    }

    public class CarHolderElement : MonoBehaviour
    {
        public void InitFromCarSetup(CarSetupDefinition carSetup, ClassType classType, bool playAnimation) => GetComponent<Text>().text = $"{carSetup.carName} ({classType})";
    }
}
