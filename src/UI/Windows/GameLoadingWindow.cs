using System.Linq;
using Cysharp.Threading.Tasks;
using DRIVE.CarSetups.Presets;
using DRIVE.Managers;
using DRIVE.Rally.Managers;
using DRIVE.UI.Core;
using DRIVE.UI.Windows.Career.Logbook.Pages.Data;
using DRIVE.UI.Windows.Gameplay;

namespace DRIVE.UI.Windows
{
    public class GameLoadingWindow : ScreenSingleton<GameLoadingWindow>
    {
        public async UniTask CareerFlowSingle(RacePageDetails details)
        {
            Show(true);
            var presets = CarPresetsManager.Get;
            presets.SelectedPreset = presets.presets.First(p => p.classType == details.raceClass.classType && p.carSetupDefinition.carName == details.race.raceCarSetup.carName);
            var track = details.raceTrack.trackPathDefinition;
            GameplayManager.Get.Init(presets.SelectedPreset, track);
            await UniTask.Yield();
            Hide(true);
            await GameplayWindow.Get.Flow();
            // The run's car and ghost go with the stage, so the next Init spawns the only car.
            Destroy(GameplayManager.Get.CurrentCarController.gameObject);
            Destroy(GameplayManager.Get.GhostCarPlayback.gameObject);
            // A retired stage (back during the run) misses splits and is not stored.
            if (GameplayManager.Get.playerLeaderboardEntry.checkpointTimes.Count == track.checkpoints.Count)
                CareerManager.Get.StoreStageResult(details.race, track, GameplayManager.Get.trackTimes.entries);
        }
    }
}
