/*
 * Popups built on ScreenSingleton. Opening one writes its content into its Text, shows it and runs
 * its own event loop on the controller until that loop exits, then hides it. Each Flow sets the
 * content for one kind of popup and returns a task that completes when the popup closes.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DRIVE.CarSetups.Core;
using DRIVE.Metagame.Core;
using DRIVE.UI.Core;
using DRIVE.UI.Windows.Career.Logbook.Leaderboards;
using UnityEngine;
using UnityEngine.UI;

namespace DRIVE.UI.Popups
{
    // Shows its content until the player closes it (back, the top bar's east button).
    public abstract class Popup<T> : ScreenSingleton<T> where T : Popup<T>
    {
        protected async UniTask Open(string content)
        {
            GetComponent<Text>().text = content;
            Show(true);
            var eventLoop = new EventLoop(name, this);
            InitializeHandlers(eventLoop);
            // The popup's loop sits on top of the controller's stack, so raised events go to its
            // handlers until it exits.
            await controller.RunLoop(eventLoop);
            Hide(true);
        }
    }

    public class TutorialChampionshipsPopup : Popup<TutorialChampionshipsPopup>
    {
        public async UniTask Flow()
        {
            // The flag is set before the popup opens, so the tutorial shows only once and a second
            // call returns at once.
            if (PlayerPrefs.GetInt("tutorial:championships") == 1) return;
            PlayerPrefs.SetInt("tutorial:championships", 1);
            await Open("Championships: drive each stage of a class in order. Finish the last class to win the team's championship.");
        }
    }

    public class ViewPhotoPopup : Popup<ViewPhotoPopup>
    {
        [SerializeField] private Sprite photo;

        public UniTask Flow(string dateText, Sprite photoSprite)
        {
            photo = photoSprite;
            return Open("Photo taken " + dateText);
        }
    }

    public class LeaderboardPopup : Popup<LeaderboardPopup>
    {
        /// <summary>
        /// Each line gives rank, name, car and summed splits, so rank 1 with splits 30 and 32 ends
        /// in 62.00.
        /// </summary>
        public UniTask Flow(List<LeaderboardEntry> entries, ClassType classType) =>
            Open($"{classType} leaderboard\n" + string.Join("\n", entries.Select(e => $"{e.rank}. {e.name} {e.carName} {e.checkpointTimes.Sum():0.00}")));
    }

    public class WishlistNowPopup : Popup<WishlistNowPopup>
    {
        public UniTask Flow() => Open("More championships are coming. Wishlist now!");
    }

    public class RewardPopup : Popup<RewardPopup>
    {
        public UniTask Flow(string carName, bool isNew) => Open(isNew ? "New car unlocked: " + carName : "Reward: " + carName);
    }
}
