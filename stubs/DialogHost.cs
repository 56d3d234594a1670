// Stand-in für MaterialDesignThemes.Wpf.DialogHost: zeigt seinen Inhalt und, solange
// IsOpen gilt, DialogContent darüber, so dass der Inhalt nicht bedient werden kann
// (Themes/Generic.xaml).
namespace MaterialDesignThemes.Wpf
{
    using System.Windows;
    using System.Windows.Controls;

    public class DialogHost : ContentControl
    {
        public static readonly DependencyProperty DialogContentProperty =
            DependencyProperty.Register("DialogContent", typeof(object), typeof(DialogHost));

        /// <summary>
        /// IsOpen binds one way by default and has no change callback in this stub, unlike
        /// MaterialDesignThemes, where it binds two way.
        /// </summary>
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(DialogHost));

        static DialogHost()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogHost), new FrameworkPropertyMetadata(typeof(DialogHost)));
        }

        public object DialogContent
        {
            get
            {
                return this.GetValue(DialogContentProperty);
            }
            set
            {
                this.SetValue(DialogContentProperty, value);
            }
        }

        public bool IsOpen
        {
            get
            {
                return (bool)this.GetValue(IsOpenProperty);
            }
            set
            {
                this.SetValue(IsOpenProperty, value);
            }
        }
    }
}
