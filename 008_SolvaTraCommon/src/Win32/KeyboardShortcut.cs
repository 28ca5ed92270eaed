using System.Windows.Forms;

namespace SolvaTra.Common.Win32
{
    /// <summary>
    /// A key with its Ctrl, Shift and Alt state; with an input language it only counts while that
    /// keyboard layout is active, without one in every layout. Shortcuts with the same keys are equal.
    /// </summary>
    public sealed class KeyboardShortcut
    {
        public KeyboardShortcut(bool control, bool shift, bool alt, Keys key, InputLanguage inputLanguage)
        {
            Control = control;
            Shift = shift;
            Alt = alt;
            Key = key;
            InputLanguage = inputLanguage;
        }

        public bool Control { get; private set; }

        public bool Shift { get; private set; }

        public bool Alt { get; private set; }

        public Keys Key { get; private set; }

        public InputLanguage InputLanguage { get; private set; }

        /// <summary>
        /// Whether a press of the key with the given modifier state in the given layout is this shortcut.
        /// </summary>
        public bool Matches(bool control, bool shift, bool alt, Keys key, InputLanguage currentLanguage)
        {
            return Control == control && Shift == shift && Alt == alt && Key == key &&
                   (InputLanguage == null || InputLanguage.Equals(currentLanguage));
        }

        public override bool Equals(object obj)
        {
            var other = obj as KeyboardShortcut;
            return other != null && Control == other.Control && Shift == other.Shift && Alt == other.Alt && Key == other.Key &&
                   Equals(InputLanguage, other.InputLanguage);
        }

        public override int GetHashCode()
        {
            return ((int)Key << 3) | (Control ? 4 : 0) | (Shift ? 2 : 0) | (Alt ? 1 : 0);
        }

        public static bool operator ==(KeyboardShortcut left, KeyboardShortcut right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(KeyboardShortcut left, KeyboardShortcut right)
        {
            return !Equals(left, right);
        }

        public override string ToString()
        {
            return string.Format("{0}{1}{2}{3}{4}", Control ? "Ctrl+" : string.Empty, Shift ? "Shift+" : string.Empty, Alt ? "Alt+" : string.Empty, Key,
                InputLanguage != null ? " [" + InputLanguage.LayoutName + "]" : string.Empty);
        }
    }
}
