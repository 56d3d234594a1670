/*
 * Holds the values the main window binds to and raises PropertyChanged for the ones it shows.
 * Setting Mode fills in the mode name, force label and travel time; setting StartPosition or
 * StoppPosition recalculates the travel distance, and both draw the derived text with a grey brush
 * until SerialInterface writes device readings in black. The text properties for the positions
 * clamp typed input to 0–40 and call back into MainWindow. Three radio flags share one index, so
 * at most one of them is true. IsConnected opens or closes the window's dialog host directly
 * instead of through PropertyChanged.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace KuLi
{
    public class NotificationMessage
    {
        public string Message { get; set; }
    }

    public class WaitMessage : NotificationMessage
    {
        public WaitMessage()
        {
            Message = "Error";
        }
    }

    public class ErrorMessage : NotificationMessage
    {
        public ErrorMessage()
        {
            Message = "Info";
        }
    }

    /// <summary>
    /// Base class that gives ViewModel its PropertyChanged event.
    /// </summary>
    public class ObservableObject : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscribers, the null-conditional call does nothing.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }
    }

    class ViewModel : ObservableObject
    {
        /// <summary>
        /// Used to open and close dialogHost and to report position edits typed into the text
        /// boxes.
        /// </summary>
        private MainWindow window;

        // Kommunikation
        private bool _isConnected;

        /// <summary>
        /// The getter depends only on Utilities.CurrentCulture. Assigning any value stores nothing
        /// and only raises change events for both language flags, so bindings read the culture
        /// again.
        /// </summary>
        public bool IsLanguage_DE
        {
            get
            {
                return Utilities.CurrentCulture == "de-DE";
            }
            set
            {
                this.OnPropertyChanged("IsLanguage_DE");
                this.OnPropertyChanged("IsLanguage_EN");
            }
        }

        /// <summary>
        /// True for any culture other than "de-DE", including the null before a language has been
        /// loaded.
        /// </summary>
        public bool IsLanguage_EN
        {
            get
            {
                return !this.IsLanguage_DE;
            }
        }

        /// <summary>
        /// Raises no PropertyChanged. Instead, the setter opens the dialog host when false and
        /// closes it when true, so it must be set on the UI thread, as SerialInterface does through
        /// the dispatcher.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return _isConnected;
            }
            set
            {
                _isConnected = value;
                this.window.dialogHost.IsOpen = !IsConnected;
            }
        }

        // ist die Verbindung aktiv (keine Programmroutine mehr aktiv)
        private bool _isActive;
        /// <summary>
        /// SerialInterface sets this to false for the length of each command sequence and back to
        /// true at the end.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return _isActive;
            }
            set
            {
                _isActive = value;
                this.OnPropertyChanged("IsActive");
            }
        }

        // Modus
        private int _mode;
        /// <summary>
        /// Setting Mode also resets the mode name, force label and default travel time, and turns
        /// the travel-time text grey.
        /// </summary>
        public int Mode
        {
            get
            {
                return _mode;
            }
            set
            {
                _mode = value;
                this.OnPropertyChanged("Mode");

                // For example, Mode 3 gives "Standard 2", "150 N" and 200 ms. Any value outside
                // 0–5 falls to the "Power 2" row.
                switch (_mode)
                {
                    case 0:
                        this.Parameter_Modus = "Dynamic 2";
                        this.Parameter_Kraft = "0 N";
                        this.Parameter_Verfahrzeit = 90;
                        break;

                    case 1:
                        this.Parameter_Modus = "Dynamic 1";
                        this.Parameter_Kraft = "50 N";
                        this.Parameter_Verfahrzeit = 120;
                        break;

                    case 2:
                        this.Parameter_Modus = "Standard 1";
                        this.Parameter_Kraft = "100 N";
                        this.Parameter_Verfahrzeit = 150;
                        break;

                    case 3:
                        this.Parameter_Modus = "Standard 2";
                        this.Parameter_Kraft = "150 N";
                        this.Parameter_Verfahrzeit = 200;
                        break;

                    case 4:
                        this.Parameter_Modus = "Standard 3";
                        this.Parameter_Kraft = "200 N";
                        this.Parameter_Verfahrzeit = 250;
                        break;

                    case 5:
                        this.Parameter_Modus = "Power 1";
                        this.Parameter_Kraft = "250 N";
                        this.Parameter_Verfahrzeit = 300;
                        break;

                    default: 
                        this.Parameter_Modus = "Power 2";
                        this.Parameter_Kraft = "300 N";
                        this.Parameter_Verfahrzeit = 350;
                        break;
                }
                // Stays grey until Ueberpruefen reads "vtim" and sets it back to black.
                this.VerfahrzeitTextBrush = grey_text;
            }
        }

        // Positionen
        private double _startPosition;
        private double _stoppPosition;
        /// <summary>
        /// Rounds to 2 decimals, raises change events for the dependent properties, then
        /// recalculates the distance. For example, stop 30.5 and start 12.004 give a start of 12
        /// and a distance of 18.5.
        /// </summary>
        public double StartPosition
        {
            get
            {
                return _startPosition;
            }
            set
            {
                _startPosition = Math.Round(value, 2);
                this.OnPropertyChanged("StartPosition");
                this.OnPropertyChanged("StartPositionText");
                this.OnPropertyChanged("Parameter_Start");
                this.OnPropertyChanged("Parameter_Weg");
                // Parameter_Weg is raised above before it is recalculated; its own setter then
                // raises Parameter_WegText with the new value.
                this.Parameter_Weg = this.StoppPosition - this.StartPosition;
                this.WegTextBrush = grey_text;
            }
        }

        public double StoppPosition
        {
            get
            {
                return _stoppPosition;
            }
            set
            {
                _stoppPosition = Math.Round(value, 2);
                this.OnPropertyChanged("StoppPosition");
                this.OnPropertyChanged("StoppPositionText");
                this.OnPropertyChanged("Parameter_Stopp");
                this.OnPropertyChanged("Parameter_Weg");
                this.Parameter_Weg = this.StoppPosition - this.StartPosition;
                this.WegTextBrush = grey_text;
            }
        }


        // Textboxen
        public String StartPositionText
        {
            // Backs the start text box.
            get
            {
                // Uses the current culture's number format, so the decimal separator follows the
                // thread culture.
                return _startPosition.ToString();
            }
            set
            {
                double pos;
                // Text that does not parse leaves the position unchanged, but the events below
                // still fire, so the box shows the stored value again.
                if (double.TryParse(value, out pos))
                {
                    if (pos > 40)
                    {
                        pos = 40;
                    }
                    else if (pos < 0)
                    {
                        pos = 0;
                    }

                    // Compares against the rounded stored value; for example, typing "12.004" over
                    // 12 still counts as a change, stores 12 and calls the window.
                    if (pos != StartPosition)
                    {
                        StartPosition = pos;
                        window.StartPosition_Changed();
                    }
                }
                // These fire even when nothing changed, so clamped input such as "55" is shown as
                // 40.
                this.OnPropertyChanged("StartPosition");
                this.OnPropertyChanged("StartPositionText");
                this.OnPropertyChanged("Parameter_Start");
                this.OnPropertyChanged("Parameter_Weg");
            }
        }

        /// <summary>
        /// Same rules as StartPositionText, but for StoppPosition and StoppPosition_Changed.
        /// </summary>
        public String StoppPositionText
        {
            get
            {
                return _stoppPosition.ToString();
            }
            set
            {
                double pos;
                if (double.TryParse(value, out pos))
                {
                    if (pos > 40)
                    {
                        pos = 40;
                    }
                    else if (pos < 0)
                    {
                        pos = 0;
                    }

                    if (pos != StoppPosition)
                    {
                        StoppPosition = pos;
                        window.StoppPosition_Changed();
                    }
                }
                this.OnPropertyChanged("StoppPosition");
                this.OnPropertyChanged("StoppPositionText");
                this.OnPropertyChanged("Parameter_Stopp");
                this.OnPropertyChanged("Parameter_Weg");
            }
        }


        // Show Values
        public string Parameter_Start
        {
            // Built from the text property, so it uses the same culture-formatted number followed
            // by " mm".
            get
            {
                return this.StartPositionText + " mm";
            }
        }

        public string Parameter_Stopp
        {
            get
            {
                return this.StoppPositionText + " mm";
            }
        }

        private double _parameter_Weg;
        /// <summary>
        /// Rounds to 2 decimals and raises only Parameter_WegText.
        /// </summary>
        public double Parameter_Weg
        {
            get
            {
                return _parameter_Weg;
            }
            set
            {
                _parameter_Weg = Math.Round(value, 2);
                // The numeric property itself raises no event here; StartPosition and
                // StoppPosition raise it themselves.
                this.OnPropertyChanged("Parameter_WegText");
            }
        }

        public string Parameter_WegText
        {
            get
            {
                return this._parameter_Weg.ToString() + " mm";
            }
        }

        private Brush _wegTextBrush = Brushes.Black;
        public Brush WegTextBrush
        {
            get
            {
                return _wegTextBrush;
            }
            set
            {
                _wegTextBrush = value;
                this.OnPropertyChanged("WegTextBrush");
            }
        }

        private string _parameter_Modus;
        public string Parameter_Modus
        {
            get
            {
                return _parameter_Modus;
            }
            set
            {
                _parameter_Modus = value;
                this.OnPropertyChanged("Parameter_Modus");
            }
        }

        private string _parameter_Kraft;
        public string Parameter_Kraft
        {
            get
            {
                return _parameter_Kraft;
            }
            set
            {
                _parameter_Kraft = value;
                this.OnPropertyChanged("Parameter_Kraft");
            }
        }

        /// <summary>
        /// In milliseconds; the setter raises only the text property, whose getter appends " ms".
        /// </summary>
        private int _parameter_Verfahrzeit;
        public int Parameter_Verfahrzeit
        {
            get
            {
                return _parameter_Verfahrzeit;
            }
            set
            {
                _parameter_Verfahrzeit = value;
                this.OnPropertyChanged("Parameter_VerfahrzeitText");
            }
        }

        public string Parameter_VerfahrzeitText
        {
            get
            {
                return _parameter_Verfahrzeit.ToString() + " ms";
            }
        }

        private Brush _verfahrzeitTextBrush = Brushes.Black;
        public Brush VerfahrzeitTextBrush
        {
            get
            {
                return _verfahrzeitTextBrush;
            }
            set
            {
                _verfahrzeitTextBrush = value;
                this.OnPropertyChanged("VerfahrzeitTextBrush");
            }
        }


        /// <summary>
        /// Used for the selected radio button, the unselected ones, and derived values that have
        /// not been read from the device.
        /// </summary>
        private SolidColorBrush blue = new BrushConverter().ConvertFromString("#287DC8") as SolidColorBrush;
        private SolidColorBrush grey = new BrushConverter().ConvertFromString("#D2D2D2") as SolidColorBrush;
        private SolidColorBrush grey_text = new BrushConverter().ConvertFromString("#A0A0A0") as SolidColorBrush;
        /// <summary>
        /// A change to the shared index affects all three flags and their brushes, so all six are
        /// raised together.
        /// </summary>
        private void OnRadioButtonChanged()
        {
            this.OnPropertyChanged("IsRadioButton_fortfahren");
            this.OnPropertyChanged("IsRadioButton_halten");
            this.OnPropertyChanged("IsRadioButton_null");
            this.OnPropertyChanged("BrushRadioButton_fortfahren");
            this.OnPropertyChanged("BrushRadioButton_halten");
            this.OnPropertyChanged("BrushRadioButton_null");
         }

        /// <summary>
        /// 0 means none selected; 1, 2 and 3 mean fortfahren, halten and null are selected.
        /// </summary>
        int _radioButton_index;

        /// <summary>
        /// Setting true selects this button. Setting false clears the index only when neither other
        /// button is selected, so unchecking one button never clears another button's selection.
        /// </summary>
        public bool IsRadioButton_fortfahren
        {
            get
            {
                return (_radioButton_index == 1);
            }
            set
            {
                if (value)
                {
                    this._radioButton_index = 1;
                    this.OnRadioButtonChanged();
                }
                else
                {
                    // For example, with halten selected (index 2), setting this to false leaves
                    // the index at 2.
                    if (! this.IsRadioButton_halten && !this.IsRadioButton_null)
                    {
                        this._radioButton_index = 0;
                        this.OnRadioButtonChanged();
                    }
                }
            }
        }

        public bool IsRadioButton_halten
        {
            get
            {
                return (_radioButton_index == 2);
            }
            set
            {
                if (value)
                {
                    this._radioButton_index = 2;
                    this.OnRadioButtonChanged();
                }
                else
                {
                    if (!this.IsRadioButton_fortfahren && !this.IsRadioButton_null)
                    {
                        this._radioButton_index = 0;
                        this.OnRadioButtonChanged();
                    }
                }
            }
        }

        public bool IsRadioButton_null
        {
            get
            {
                return (_radioButton_index == 3);
            }
            set
            {
                if (value)
                {
                    this._radioButton_index = 3;
                    this.OnRadioButtonChanged();
                }
                else
                {
                    if (!this.IsRadioButton_fortfahren && !this.IsRadioButton_halten)
                    {
                        this._radioButton_index = 0;
                        this.OnRadioButtonChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Read-only and recalculated from the index; OnRadioButtonChanged raises it.
        /// </summary>
        public Brush BrushRadioButton_fortfahren
        {
            get
            {
                if (this.IsRadioButton_fortfahren)
                {
                    return this.blue;
                }
                else
                {
                    return this.grey;
                }
            }
        }

        public Brush BrushRadioButton_halten
        {
            get
            {
                if (this.IsRadioButton_halten)
                {
                    return this.blue;
                }
                else
                {
                    return this.grey;
                }
            }
        }

        public Brush BrushRadioButton_null
        {
            get
            {
                if (this.IsRadioButton_null)
                {
                    return this.blue;
                }
                else
                {
                    return this.grey;
                }
            }
        }

        /// <summary>
        /// Starts ticked; SetHaltekraft changes it only after the device confirms both values.
        /// </summary>
        private bool _isChecked_Haltekraft = true;
        public bool IsChecked_Haltekraft
        {
            get
            {
                return _isChecked_Haltekraft;
            }
            set
            {
                _isChecked_Haltekraft = value;
                this.OnPropertyChanged("IsChecked_Haltekraft");
            }
        }

        private bool _isChecked_Position;
        public bool IsChecked_Position
        {
            get
            {
                return _isChecked_Position;
            }
            set
            {
                _isChecked_Position = value;
                this.OnPropertyChanged("IsChecked_Position");
            }
        }
     
        /// <summary>
        /// The dialog host opens at construction, before any connection attempt.
        /// </summary>
        public ViewModel(MainWindow window)
        {
            this.window = window;
            this.window.dialogHost.IsOpen = true;
        }
    }
}
