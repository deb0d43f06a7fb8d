/*
 * Lists three input kinds: keyboard, joystick and steering wheel.
 */
namespace DRIVE.UI.Windows.Gameplay.Mobile
{
    public enum CurrentInputType { Keyboard, Joystick, SteeringWheel }
}
