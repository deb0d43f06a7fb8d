/*
 * Checks Rewired's last active controller every frame and maps it to a hardware kind. It raises
 * the static ControllerChanged event only when that kind changes.
 */
using System;
using System.Linq;
using DRIVE.UI.Navigation.Glyphs.Core.Enums;
using DRIVE.Utils;
using Rewired;
using Rewired.Integration.UnityUI;
using UnityEngine;

namespace DRIVE.UI.Navigation.Glyphs.Core
{
    public class RewiredGlyphManager : MonoBehaviourSingleton<RewiredGlyphManager>
    {
        public static event Action ControllerChanged;

        [SerializeField] private RewiredStandaloneInputModule inputModule;
        [SerializeField] private HardwareDefinition lastActiveController;

        public RewiredStandaloneInputModule InputModule => inputModule;

        private void Update()
        {
            Controller controller = ReInput.controllers.GetLastActiveController();
            // No controller gives None. A joystick counts as a steering wheel only with a Racing
            // Wheel template, and otherwise as a gamepad.
            HardwareDefinition hardware = controller?.type switch
            {
                ControllerType.Mouse => HardwareDefinition.Mouse,
                ControllerType.Keyboard => HardwareDefinition.Keyboard,
                ControllerType.Joystick => controller.Templates.Any(t => t.name == "Racing Wheel") ? HardwareDefinition.SteeringWheel : HardwareDefinition.Gamepad,
                _ => HardwareDefinition.None
            };
            // lastActiveController starts as None, so the first frame with any controller raises
            // the event once.
            if (hardware == lastActiveController) return;
            lastActiveController = hardware;
            Debug.Log($"[Glyphs] Active controller: {hardware}");
            ControllerChanged?.Invoke();
        }

        public HardwareDefinition GetLastActiveController() => lastActiveController;
    }
}
