// Stand-in für MahApps.Metro.Controls.WindowCommands: reiht seine Elemente nebeneinander auf.
namespace MahApps.Metro.Controls
{
    using System.Windows.Controls;

    /// <summary>
    /// A panel here, whereas MahApps makes WindowCommands an items control.
    /// </summary>
    public class WindowCommands : StackPanel
    {
        public WindowCommands()
        {
            this.Orientation = Orientation.Horizontal;
        }
    }
}
