/*
 * Builds each node's header once, in the constructor, as a horizontal panel holding a check box,
 * an image and a text block in that order; every property reads or writes one of those three
 * controls directly, so the node keeps no copy of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WindowsPhoneCommands
{
    /// <summary>
    /// A tree node whose header shows an optional check box, an icon and a text.
    /// </summary>
    public class TreeViewWithIcons : TreeViewItem
    {
        /// <summary>
        /// The check box starts collapsed, so it takes no room in the header until CheckedVisibled
        /// is set true, and setting it false collapses it again rather than merely hiding it.
        /// </summary>
        private readonly CheckBox _check = new CheckBox { VerticalAlignment = VerticalAlignment.Center, Visibility = Visibility.Collapsed };
        private readonly Image _icon = new Image { Margin = new Thickness(2, 0, 4, 0), VerticalAlignment = VerticalAlignment.Center };
        private readonly TextBlock _text = new TextBlock { VerticalAlignment = VerticalAlignment.Center };

        public TreeViewWithIcons()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(_check);
            panel.Children.Add(_icon);
            panel.Children.Add(_text);
            Header = panel;
        }

        public string HeaderText { get { return _text.Text; } set { _text.Text = value; } }

        public ImageSource Icon { get { return _icon.Source; } set { _icon.Source = value; } }

        /// <summary>
        /// Until IconWidth and IconHeight are set, the image keeps the NaN width and height every
        /// WPF element starts with, so it sizes itself from its source.
        /// </summary>
        public double IconWidth { get { return _icon.Width; } set { _icon.Width = value; } }

        public double IconHeight { get { return _icon.Height; } set { _icon.Height = value; } }

        public bool CheckedVisibled
        {
            get { return _check.Visibility == Visibility.Visible; }
            set { _check.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }
    }
}
