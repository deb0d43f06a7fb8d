/*
 * The kinds of input hardware the glyph manager can report.
 */
namespace DRIVE.UI.Navigation.Glyphs.Core.Enums
{
    public enum HardwareDefinition { None, Mouse, Keyboard, Gamepad, SteeringWheel }
}
