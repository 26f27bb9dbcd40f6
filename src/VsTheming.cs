using System.Windows;
using System.Windows.Media;
using Microsoft.VisualStudio.Shell;

namespace WindowsPhoneCommands
{
    /// <summary>
    /// Brushes of the current Visual Studio theme, with the system colors where no theme is loaded
    /// (the XAML designer).
    /// </summary>
    internal static class VsTheming
    {
        private static readonly SolidColorBrush ColorError = CreateColorError();

        private static SolidColorBrush CreateColorError()
        {
            var brush = new SolidColorBrush(Colors.Red);
            brush.Freeze();
            return brush;
        }

        private static Brush Themed(object key, Brush system)
        {
            var brush = Application.Current == null ? null : Application.Current.TryFindResource(key) as Brush;
            return brush ?? system;
        }

        public static Brush GetDialogBackground()
        {
            return Themed(VsBrushes.ToolWindowBackgroundKey, SystemColors.ControlBrush);
        }

        public static Brush GetWindowText()
        {
            return Themed(VsBrushes.ToolWindowTextKey, SystemColors.ControlTextBrush);
        }

        public static Brush GetWindowHighlightText()
        {
            return Themed(VsBrushes.HighlightKey, SystemColors.HighlightBrush);
        }

        public static Brush GetWindowDisabledText()
        {
            return Themed(VsBrushes.GrayTextKey, SystemColors.GrayTextBrush);
        }

        /// <summary>
        /// Always the same brush: callers tell a marked control by comparing its border brush with
        /// this one by reference.
        /// </summary>
        public static SolidColorBrush GetColorError()
        {
            return ColorError;
        }
    }
}
