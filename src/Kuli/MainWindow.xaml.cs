/*
 * Builds the view model, binds it to the window and opens the serial connection during
 * construction. Each user action then sends the matching view-model value to the serial interface.
 * Every device command returns at once when the view model reports no connection, and otherwise
 * runs inside a WaitCursor using block, so the cursor object is disposed when the await ends or
 * throws. A drag flag makes a slider drag send one mode load on release instead of one per step.
 * Closing the window disconnects the serial link.
 */
using MahApps.Metro.Controls;
using MaterialDesignThemes.Wpf;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace KuLi
{
    public partial class MainWindow : MetroWindow
    {
        private ViewModel viewModel = null;
        private SerialInterface serialInterface = null;

        /// <summary>
        /// True only between the slider's DragStarted and DragCompleted events, and while set,
        /// ValueChanged sends nothing.
        /// </summary>
        private bool dragStarted = false;

        public MainWindow()
        {
            InitializeComponent();
            Utilities.SetLanguageDictionary(this);

            // The view model must exist before it becomes the DataContext and before
            // SerialInterface is built, because both take this instance.
            viewModel = new ViewModel(this);
            this.DataContext = viewModel;

            serialInterface = new SerialInterface(viewModel, this);
            // The connection attempt starts from the constructor, before any handler can check
            // IsConnected.
            serialInterface.ConnectWithKuLi();
        }

        private void WindowClose_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Runs on every close path that raises Closing, so the serial link is released with
            // the window.
            serialInterface.Disconnect();
        }

        private void SetLanguage_DE(object sender, MouseButtonEventArgs e)
        {
            Utilities.SetLanguage("de-DE");
            // Stores the chosen language in the view model so bound controls can show it.
            viewModel.IsLanguage_DE = true;
        }

        private void SetLanguage_EN(object sender, MouseButtonEventArgs e)
        {
            Utilities.SetLanguage("en-US");
            viewModel.IsLanguage_DE = false;
        }


        private void Slider_DragStarted(object sender, DragStartedEventArgs e)
        {
            dragStarted = true;
        }

        private async void Slider_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Cleared before the await, so later ValueChanged events, such as keyboard steps, send
            // again.
            dragStarted = false;
            await ModeChanged();
        }

        /// <summary>
        /// For example, dragging across five values sends nothing during the drag and one load on
        /// DragCompleted, while a single click or arrow-key step sends at once.
        /// </summary>
        private async void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!dragStarted)
            {
                await ModeChanged();
            }
        }

        /// <summary>
        /// Shared by both slider paths, it sends the view model's current Mode, not the event's
        /// value.
        /// </summary>
        private async System.Threading.Tasks.Task ModeChanged()
        {
            if (!viewModel.IsConnected)
            {
                return;
            }
            using (new WaitCursor())
            {
                await serialInterface.LoadParameter(viewModel.Mode);
            }
        }

        /// <summary>
        /// Public, unlike the event handlers, so code outside the window can send the new start
        /// position.
        /// </summary>
        public async void StartPosition_Changed()
        {
            if (!viewModel.IsConnected)
            {
                return;
            }
            using (new WaitCursor())
            {
                await serialInterface.SendStartPos(viewModel.StartPosition);
            }
        }

        public async void StoppPosition_Changed()
        {
            if (!viewModel.IsConnected)
            {
                return;
            }
            using (new WaitCursor())
            {
                await serialInterface.SendStoppPos(viewModel.StoppPosition);
            }
        }

        private async void Button_Einlernen_Click(object sender, RoutedEventArgs e)
        {
            if (!viewModel.IsConnected)
            {
                return;
            }
            using (new WaitCursor())
            {
                await serialInterface.Einlernen();
            }
        }

        private async void Button_Referenzfahrt_Click(object sender, RoutedEventArgs e)
        {
            if (!viewModel.IsConnected)
            {
                return;
            }
            using (new WaitCursor())
            {
                await serialInterface.Referenzfahrt();
            }
        }

        private async void Button_Ueberpruefen_Click(object sender, RoutedEventArgs e)
        {
            if (!viewModel.IsConnected)
            {
                return;
            }
            using (new WaitCursor())
            {
                await serialInterface.Ueberpruefen();
            }
        }

        private async void Button_Speichern_Click(object sender, RoutedEventArgs e)
        {
            if (!viewModel.IsConnected)
            {
                return;
            }
            using (new WaitCursor())
            {
                await serialInterface.Speichern();
            }
        }

        /// <summary>
        /// Sends the bound view-model flag rather than reading the sender's checked state.
        /// </summary>
        private async void toggle_haltekraft_Changed(object sender, RoutedEventArgs e)
        {
            if (!viewModel.IsConnected)
            {
                return;
            }
            using (new WaitCursor())
            {
                await serialInterface.SetHaltekraft(viewModel.IsChecked_Haltekraft);
            }
        }

        private async void toggle_position_Changed(object sender, RoutedEventArgs e)
        {
            if (!viewModel.IsConnected)
            {
                return;
            }
            using (new WaitCursor())
            {
                await serialInterface.SetPositionMode(viewModel.IsChecked_Position);
            }
        }

        /// <summary>
        /// All three radio flags are sent together, so the device gets the whole block-mode
        /// selection in one call.
        /// </summary>
        private async void radioButton_block_Checked(object sender, RoutedEventArgs e)
        {
            if (!viewModel.IsConnected)
            {
                return;
            }
            using (new WaitCursor())
            {
                await serialInterface.SetBlockMode(viewModel.IsRadioButton_fortfahren, viewModel.IsRadioButton_halten, viewModel.IsRadioButton_null);
            }
        }
    }
}
