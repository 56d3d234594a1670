// Stand-in für MahApps.Metro.Controls.MetroWindow: ein Fenster, das seine
// RightWindowCommands in einer Zeile über dem Inhalt zeigt (Themes/Generic.xaml).
namespace MahApps.Metro.Controls
{
    using System.Windows;

    public class MetroWindow : Window
    {
        public static readonly DependencyProperty RightWindowCommandsProperty =
            DependencyProperty.Register("RightWindowCommands", typeof(WindowCommands), typeof(MetroWindow));

        static MetroWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MetroWindow), new FrameworkPropertyMetadata(typeof(MetroWindow)));
        }

        // ohne eigene Titelleiste bleibt dies ein einfacher Wert
        public bool ShowCloseButton { get; set; }

        public WindowCommands RightWindowCommands
        {
            get
            {
                return (WindowCommands)this.GetValue(RightWindowCommandsProperty);
            }
            set
            {
                this.SetValue(RightWindowCommandsProperty, value);
            }
        }
    }
}
