/*
 * Reads the vehicle input provider every frame, shapes throttle, brake, steering and handbrake,
 * and passes them to the current car through GameplayManager. Steering first goes through a
 * deadzone and then a response curve chosen by device class: a racing wheel template, a joystick
 * as last active controller, or otherwise keyboard. For joystick and keyboard, steering is also
 * smoothed toward its target at a rate that grows the longer the input is held. Button actions
 * from Rewired player 0 are subscribed in OnEnable and removed in OnDisable, and each handler
 * queues a gameplay event on the controller. The device class found in Update also decides which
 * pad SetGamepadVibration drives.
 */
using System.Collections.Generic;
using DRIVE.Metagame.Core;
using DRIVE.Metagame.Events.Gameplay;
using DRIVE.PhotoMode;
using DRIVE.Rally.Managers;
using DRIVE.UI.Core;
using DRIVE.UI.Windows.Gameplay;
using DRIVE.UI.Windows.Gameplay.Mobile;
using DRIVE.Utils;
using NWH.VehiclePhysics2.Input;
using Rewired;
using UnityEngine;

namespace DRIVE.Rally.Input
{
    public class GameplayInputManager : MonoBehaviourSingleton<GameplayInputManager>
    {
        [Header("Input Setup")]
        [SerializeField]
        private Z_Plugins.NWH.Vehicle_Physics_2.Scripts.OptionalPackages.Input.DefaultInput.DefaultInputProvider defaultInput = null;

        /// <summary>
        /// Update overwrites this with the detected device every frame, so the serialized value
        /// only matters before the first Update; SetGamepadVibration reads it to decide whether any
        /// pad may rumble.
        /// </summary>
        [SerializeField] private CurrentInputType currentInputType = CurrentInputType.Keyboard;

        [Header("Input Curve")]
        [SerializeField]
        private AnimationCurve inputSteeringCurve = default;

        /// <summary>
        /// Magnitudes below this count as zero and the rest is rescaled to 0..1; it must stay below
        /// 1 because Update divides by 1 - deadzone.
        /// </summary>
        [SerializeField] private float deadzone = 0.1f;

        /// <summary>
        /// Base smoothing rates for keyboard and joystick steering; each is multiplied by deltaTime
        /// and steerSensitivity to form the Lerp factor.
        /// </summary>
        [SerializeField] private float inputSensitivity = 10;
        [SerializeField] private float inputJoySensitivity = 10;

        [Header("Joy Input Curve")]
        [SerializeField]
        private AnimationCurve inputJoyCurve = default;

        [Header("Steering Wheel Input Curve")]
        [SerializeField]
        private AnimationCurve inputSteeringWheelCurve = default;

        [SerializeField] private float inputSteeringWheelSensitivity = 1000000;

        /// <summary>
        /// Update combines both flags: with both false, throttle is zeroed and the handbrake is
        /// held; with only inputEnabled false, throttle is clamped to 0..1, so braking and reverse
        /// are dropped. The button handlers check inputEnabled only.
        /// </summary>
        public bool inputEnabled = true;
        public bool introInputEnabled = true;

        private float inputAcceleration;
        private float inputSteering;
        /// <summary>
        /// Ramp from 0 to 1 that rises at 5 per second while steering is off centre, so it is full
        /// after 0.2 s, and drops to 0 when steering is centred.
        /// </summary>
        private float inputSteeringTime;
        private bool inputHandbrake;

        private float steerSensitivity;
        /// <summary>
        /// Random rumble multiplier: the current value eases toward the next one, and a new target
        /// in 0.3..1 is drawn every 0.2 s.
        /// </summary>
        private float randomVibrationValue = 1f;
        private float randomVibrationNext = 1f;
        private float randomVibrationChange;
        
        [InstaBind] private Metagame.Core.Controller controller;
        /// <summary>
        /// Cached in OnEnable and used later by OnDisable and SetGamepadVibration.
        /// </summary>
        private Player player;

        private VehicleInputProviderBase CurrentInputProvider
        {
            get { return defaultInput; }
        }

        public override void Awake()
        {
            base.Awake();
            Insta.Init(this);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // All bindings and vibration use Rewired player 0 only.
            player = ReInput.players.GetPlayer(0);
            player.AddInputEventDelegate(OnGearUp, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed,
                "GearUp");
            player.AddInputEventDelegate(OnGearDown, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed,
                "GearDown");
            player.AddInputEventDelegate(OnResetCar, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed,
                "Car Reset");
            player.AddInputEventDelegate(OnResetCarEnd, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased,
                "Car Reset");
            player.AddInputEventDelegate(ChangeCamera, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed,
                "Change Camera");
            player.AddInputEventDelegate(ChangeQuality, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed,
                "Change Quality");

            // The stored setting (default 1) is reloaded on every enable, replacing any value set
            // earlier through SetSensitivity.
            steerSensitivity = PlayerPrefs.GetFloat("settings:steerSensitivity", 1f);
        }

        private void OnDisable()
        {
            player.RemoveInputEventDelegate(OnGearUp);
            player.RemoveInputEventDelegate(OnGearDown);
            player.RemoveInputEventDelegate(OnResetCar);
            player.RemoveInputEventDelegate(OnResetCarEnd);
            player.RemoveInputEventDelegate(ChangeCamera);
            player.RemoveInputEventDelegate(ChangeQuality);

            // Called with zeros so no pad is left rumbling while this component is disabled.
            SetGamepadVibration(0f, 0f);
        }

        /// <summary>
        /// Scales the steering smoothing rate; it is not written to PlayerPrefs here, so the next
        /// OnEnable reloads the stored value.
        /// </summary>
        public void SetSensitivity(float sensitivity)
        {
            steerSensitivity = sensitivity;
        }

        public void SetGamepadVibration(float vibrationX, float vibrationY)
        {
            // Only the most recently used joystick vibrates; every other pad is zeroed so rumble
            // never stays on a pad that was put down. Before any input every pad is zeroed.
            int LastActiveControllerId = ReInput.controllers.GetLastActiveController()?.id ?? -1;

            if (currentInputType == CurrentInputType.Joystick)
            {
                foreach (var joystick in player.controllers.Joysticks)
                {
                    if (!joystick.supportsVibration)
                        continue;

                    if (LastActiveControllerId == joystick.id)
                    {
                        if (joystick.vibrationMotorCount > 0)
                        {
                            // Motor 0 takes the X value and motor 1 the Y value, each scaled by
                            // the random multiplier so the rumble flickers between 30% and 100%
                            // strength.
                            joystick.SetVibration(0, vibrationX * randomVibrationValue);
                        }

                        if (joystick.vibrationMotorCount > 1)
                        {
                            joystick.SetVibration(1, vibrationY * randomVibrationValue);
                        }
                    }
                    else
                    {
                        if (joystick.vibrationMotorCount > 0)
                        {
                            joystick.SetVibration(0, 0f);
                        }

                        if (joystick.vibrationMotorCount > 1)
                        {
                            joystick.SetVibration(1, 0f);
                        }
                    }
                }
            }
            else
            {
                foreach (var joystick in player.controllers.Joysticks)
                {
                    if (!joystick.supportsVibration)
                        continue;

                    if (joystick.vibrationMotorCount > 0)
                    {
                        joystick.SetVibration(0, 0f);
                    }

                    if (joystick.vibrationMotorCount > 1)
                    {
                        joystick.SetVibration(1, 0f);
                    }
                }
            }
        }

        private void Update()
        {
            // Brake overrides throttle: with throttle 0.8 and brake 0.5 the car receives -0.5.
            inputAcceleration = CurrentInputProvider.Throttle();

            var brakeVal = CurrentInputProvider.Brakes();
            if (brakeVal > 0f)
            {
                inputAcceleration = -brakeVal;
            }

            // Eases toward the target at a factor of 10 per second, so each new target is reached
            // smoothly over a few frames.
            randomVibrationValue = Mathf.Lerp(randomVibrationValue, randomVibrationNext, Time.deltaTime * 10);
            if (randomVibrationChange + 0.2f < Time.time)
            {
                randomVibrationNext = Random.Range(0.3f, 1f);
                randomVibrationChange = Time.time;
            }

            // Used only to find a racing wheel, by the name of the first template of the first
            // steering source.
            List<InputActionSourceData> source = new List<InputActionSourceData>(defaultInput.SteeringActionSources());
            var value = CurrentInputProvider.Steering();

            // Rescales past the deadzone while keeping the sign: with deadzone 0.1, an input of
            // -0.55 gives (0.55 - 0.1) / 0.9 = 0.5, so -0.5; an input of 1 stays 1.
            var targetSteering = Mathf.Abs(value) < deadzone
                ? 0f
                : (Mathf.Abs(value) - deadzone) / (1f - deadzone) * Mathf.Sign(value);

            inputSteeringTime = targetSteering == 0 ? 0 : inputSteeringTime + Time.deltaTime * 5f;
            inputSteeringTime = Mathf.Clamp(inputSteeringTime, 0, 1);

            bool isSteeringWheel = false;

            if (source.Count > 0 && source[0].controller.Templates.Count > 0)
            {
                if (source[0].controller.Templates[0].name == "Racing Wheel")
                {
                    isSteeringWheel = true;
                }
            }

            // A wheel is applied through its curve with no smoothing. Because the type becomes
            // SteeringWheel, SetGamepadVibration then zeroes all pads.
            if (isSteeringWheel)
            {
                targetSteering = inputSteeringWheelCurve.Evaluate(Mathf.Abs(targetSteering)) * Mathf.Sign(targetSteering);
                inputSteering = targetSteering;
                currentInputType = CurrentInputType.SteeringWheel;
            }
            else if (ReInput.controllers.GetLastActiveController() != null &&
                     ReInput.controllers.GetLastActiveController().type == ControllerType.Joystick)
            {
                // While steering, the rate grows from 0.5x to 1.5x of the base over the ramp; for
                // example, a base of 10 at half ramp gives 10. The rate falls back to the base
                // when steering is centred.
                var currentSensitivity = targetSteering == 0
                    ? inputJoySensitivity
                    : inputJoySensitivity * Mathf.Lerp(0.5f, 1.5f, inputSteeringTime);
                targetSteering = inputJoyCurve.Evaluate(Mathf.Abs(targetSteering)) * Mathf.Sign(targetSteering);
                // Lerp clamps its factor to 1, so a large sensitivity snaps straight to the
                // target. At 60 fps with rate 10 and sensitivity 1, about a sixth of the remaining
                // gap closes each frame.
                inputSteering = Mathf.Lerp(inputSteering, targetSteering, Time.deltaTime * currentSensitivity * steerSensitivity);
                currentInputType = CurrentInputType.Joystick;
            }
            else
            {
                // This branch also covers the case where no controller has been used yet.
                var currentSensitivity = targetSteering == 0
                    ? inputSensitivity
                    : inputSensitivity * Mathf.Lerp(0.5f, 1.5f, inputSteeringTime);
                targetSteering = inputSteeringCurve.Evaluate(Mathf.Abs(targetSteering)) * Mathf.Sign(targetSteering);
                inputSteering = Mathf.Lerp(inputSteering, targetSteering, Time.deltaTime * currentSensitivity * steerSensitivity);
                currentInputType = CurrentInputType.Keyboard;
            }

            // Any non-zero handbrake value counts as pulled.
            inputHandbrake = defaultInput.Handbrake() != 0;

            if (!inputEnabled)
            {
                if (!introInputEnabled)
                {
                    inputAcceleration = 0f;
                    inputHandbrake = true;
                }

                if (introInputEnabled)
                {
                    inputAcceleration = Mathf.Clamp01(inputAcceleration);
                }
            }

            // Input is sent only once GameplayManager has spawned a car.
            if (GameplayManager.Get.CurrentCarController != null)
            {
                GameplayManager.Get.CurrentCarController.SetInput(inputAcceleration, inputSteering, inputHandbrake);
            }
        }

        /// <summary>
        /// Handlers only queue events on the controller; the car and camera act on them wherever
        /// those events are handled.
        /// </summary>
        private void OnGearUp(InputActionEventData inputActionEventData)
        {
            if (!inputEnabled)
                return;

            controller.EnqueueEvent(new GearUpEvent());
        }

        private void OnGearDown(InputActionEventData inputActionEventData)
        {
            if (!inputEnabled)
                return;

            controller.EnqueueEvent(new GearDownEvent());
        }

        private void OnResetCar(InputActionEventData inputActionEventData)
        {
            if (!inputEnabled)
                return;

            controller.EnqueueEvent(new ResetCarEvent());
        }

        private void OnResetCarEnd(InputActionEventData inputActionEventData)
        {
            if (!inputEnabled)
                return;

            controller.EnqueueEvent(new ResetCarEndEvent());
        }

        private void SloMo(InputActionEventData inputActionEventData)
        {
            if (!inputEnabled)
                return;

            controller.EnqueueEvent(new SloMoEvent());
        }

        private void ChangeCamera(InputActionEventData inputActionEventData)
        {
            if (!inputEnabled)
                return;

            controller.EnqueueEvent(new ChangeCameraEvent());
        }

        private void ChangeQuality(InputActionEventData inputActionEventData)
        {
            if (!inputEnabled)
                return;

            controller.EnqueueEvent(new ChangeQualityEvent());
        }

        private void PhotoMode(InputActionEventData inputActionEventData)
        {
            if (!inputEnabled)
                return;

            controller.EnqueueEvent(new PhotoModeWindow.OpenPhotoModeEvent());
        }
    }
}
