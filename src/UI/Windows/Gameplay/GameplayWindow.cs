/*
 * Drives one stage on screen. Flow shows the window, resets its counters, registers handlers on a
 * fresh event loop and starts that loop. It then counts down with only intro input on, raises the
 * start event and waits for the loop to exit before hiding. Gameplay events go straight to the
 * gameplay manager, while end and back events pass through EndRace, which exits the loop only once
 * the manager reports the race ended. The other public methods update the message and flags from
 * outside.
 */
using System;
using Cysharp.Threading.Tasks;
using DRIVE.Metagame.Core;
using DRIVE.Metagame.Events;
using DRIVE.Metagame.Events.Gameplay;
using DRIVE.Rally.Input;
using DRIVE.Rally.Managers;
using DRIVE.UI.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DRIVE.UI.Windows.Gameplay
{
    public class GameplayWindow : ScreenSingleton<GameplayWindow>
    {
        [SerializeField] private Text message;
        [SerializeField] private int countdown = 3;
        [SerializeField] private bool resetTimerVisible;
        [SerializeField] private bool wrongWayVisible;
        [SerializeField] private int penaltiesShown;
        [SerializeField] private float progress;

        // The stage: an intro (throttle only) with a countdown, the start, and the run until the race
        // has ended.
        public async UniTask Flow()
        {
            Show(true);
            wrongWayVisible = false;
            penaltiesShown = 0;
            progress = 0f;
            var loop = new EventLoop(nameof(GameplayWindow), this);
            InitializeHandlers(loop);
            // Handlers are registered just above, before the loop starts running. The loop is
            // awaited only after the countdown, so events are handled during the intro.
            var run = controller.RunLoop(loop);
            // While the countdown runs, main driving input is off and only intro input is on.
            GameplayInputManager.Get.inputEnabled = false;
            GameplayInputManager.Get.introInputEnabled = true;
            // With countdown 3, the message reads 3, 2 and 1 a second apart, then GO; zero or less
            // goes straight to GO.
            for (int i = countdown; i > 0; i--)
            {
                message.text = i.ToString();
                await UniTask.Delay(1000);
            }
            message.text = "GO";
            controller.RaiseEvent(new StartRaceEvent());
            // Completes only when EndRace calls loop.Exit, so the window stays shown until then.
            await run;
            Hide(true);
        }

        // Back retires from the stage: a forced end.
        protected override void InitializeHandlers(EventLoop loop)
        {
            var manager = GameplayManager.Get;
            On<GearUpEvent>(loop, manager.OnGearUpEvent);
            On<GearDownEvent>(loop, manager.OnGearDownEvent);
            On<ResetCarEvent>(loop, () => manager.OnResetCarEvent());
            On<ResetCarEndEvent>(loop, manager.OnResetCarEndEvent);
            On<SloMoEvent>(loop, manager.OnSloMoEvent);
            On<ChangeCameraEvent>(loop, manager.OnChangeCameraEvent);
            On<ChangeQualityEvent>(loop, manager.OnQualityChangeEvent);
            On<StartRaceEvent>(loop, manager.OnStartRaceEvent);
            // End and back events both go through EndRace; Back always asks for a forced end.
            loop.AddHandler<EndRaceEvent>(e => EndRace(loop, e.forced));
            loop.AddHandler<BackEvent>(e => EndRace(loop, true));
        }

        /// <summary>
        /// Adapts a parameterless action into a handler that ignores the event and finishes at
        /// once.
        /// </summary>
        private static void On<T>(EventLoop loop, Action action) where T : IEvent
        {
            loop.AddHandler<T>(e =>
            {
                action();
                return UniTask.CompletedTask;
            });
        }

        private async UniTask EndRace(EventLoop loop, bool forced)
        {
            await GameplayManager.Get.OnEndRaceEvent(forced);
            // If the manager does not report the race as ended, the loop keeps running and Flow
            // keeps waiting.
            if (GameplayManager.Get.RaceEnded) loop.Exit();
        }

        public void ToggleResetTimer(bool visible)
        {
            resetTimerVisible = visible;
        }

        public void ShowWrongWay()
        {
            wrongWayVisible = true;
            message.text = "WRONG WAY";
        }

        public void CloseWrongWay()
        {
            // Clears the message only while the wrong-way flag is set, so closing when nothing is
            // shown leaves other text alone.
            if (wrongWayVisible) message.text = "";
            wrongWayVisible = false;
        }

        public void ShowTimePenalty()
        {
            // Counts the penalties shown since Flow last reset the counter to zero.
            penaltiesShown++;
            message.text = "TIME PENALTY";
        }

        public void UpdateProgress(float value)
        {
            progress = value;
        }
    }
}
