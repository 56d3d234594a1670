/*
 * Finds a KuLi device on a serial port, keeps polling it, and turns the window's actions into text
 * commands. ConnectWithKuLi opens each port in turn and keeps the first one whose reply to "RV"
 * contains "KuLi". A background loop then sends "Stat" about every 100 ms and stores the reply in
 * lastState; when a poll fails, the loop closes the port and shows the error dialog. Public
 * commands go through Send, which pauses that loop with the bw_halt/bw_busy handshake before it
 * uses the port. Results are written into the ViewModel, whose IsActive is false while a command
 * sequence runs, and device position values are turned into millimetres with the factor from
 * GetMMPU.
 */
namespace KuLi
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using System.Threading;
    using System.IO.Ports;
    using System.Windows;
    using System.Windows.Media;

    class SerialInterface
    {
        // Kommunikation
        private ViewModel viewModel;
        private MainWindow window;
        private SerialPort serialPort;
        private CancellationTokenSource cts;
        private Task checkConnectionTask;
        /// <summary>
        /// Set by the poll loop before each "Stat" exchange and cleared only when the loop sees
        /// bw_halt set, so Send can wait on it until polling has paused.
        /// </summary>
        private bool bw_busy;
        /// <summary>
        /// Raised by Send for the length of one command and cleared in its finally block, so
        /// polling picks up again even when the command throws.
        /// </summary>
        private bool bw_halt;
        /// <summary>
        /// Text of the last "Stat" reply after its first colon, written only by the poll loop.
        /// Einlernen, Referenzfahrt and Ueberpruefen read single characters of it (indexes 2, 5 and
        /// 6) to follow a move. It is null until the first poll completes.
        /// </summary>
        private String lastState;

        public SerialInterface(ViewModel viewModel, MainWindow window)
        {
            this.viewModel = viewModel;
            this.window = window;
        }

        /// <summary>
        /// Because this is async void, the caller gets control back at the first await and sees the
        /// outcome only through viewModel.IsConnected and the dialogs set at the end. Ports are
        /// tried in the order GetPortNames returns them, each for up to about two seconds.
        /// </summary>
        public async void ConnectWithKuLi()
        {

            // Ports durchgehen
            string[] ports = SerialPort.GetPortNames();
            // Connect leaves serialPort open and IsConnected true only on success; on failure it
            // closes the port again before the next name is tried.
            foreach (String port in ports)
            {
                // Verbindun versuchen
                await Connect(port);

                // gefunden?
                if (this.viewModel.IsConnected)
                {
                    break;
                }
            }

            // Setting Mode to 3 makes the ViewModel setter fill in "Standard 2", "150 N" and 200
            // ms as the shown defaults.
            if (this.viewModel.IsConnected)
            {
                this.viewModel.Mode = 3;
                this.viewModel.IsActive = true;
            }
            else
            {
                // Assigning false also opens the dialog host through the IsConnected setter, even
                // if it was already false.
                this.window.dialog_not_found.Visibility = Visibility.Visible;
                this.viewModel.IsConnected = false;
            }

            // Both search dialogs are hidden whether or not a device was found.
            this.window.dialog_search.Visibility = Visibility.Collapsed;
            this.window.dialog_progressBar.Visibility = Visibility.Collapsed;

        }

        /// <summary>
        /// Replaces the serialPort field with a new port, opens it, and probes for up to 2 s by
        /// sending "RV" every 50 ms. On a reply containing "KuLi" it starts the poll loop and
        /// returns with the port left open. A timeout or any exception (for example, a port that is
        /// busy) ends in Disconnect.
        /// </summary>
        private async Task Connect(String portName)
        {
            try
            {
                serialPort = new SerialPort();
                serialPort.PortName = portName;
                serialPort.BaudRate = 38400;
                serialPort.DataBits = 8;
                serialPort.StopBits = StopBits.Two;
                serialPort.Parity = Parity.None;
                // WriteLine appends this carriage return and ReadLine in WaitForAnswer splits
                // replies on it, so both sides of every exchange depend on this terminator.
                serialPort.NewLine = "\r";
                // ReadLine throws a TimeoutException after one second without a full line;
                // WaitForAnswer catches it and sends the command again.
                serialPort.ReadTimeout = 1000;
                serialPort.Open();


                // Testen, ob Kuli da ist, max 2sec damit beschäftigen
                DateTime startTime = DateTime.Now;
                // Throws away bytes that were already waiting, so earlier traffic on the port is
                // not taken for the device's reply.
                serialPort.ReadExisting();
                while ((DateTime.Now - startTime).TotalMilliseconds < 2000)
                {
                    // Version anfordern
                    serialPort.WriteLine("RV");

                    // etwas warten
                    await Task.Delay(50);

                    // auf Antwort prüfen
                    String ret = serialPort.ReadExisting();
                    // ReadExisting returns whatever arrived within the 50 ms; a slower reply is
                    // still in the buffer and is picked up together with the next read.
                    if (ret != null && ret.Contains("KuLi"))
                    {
                        // Überwachung starten
                        this.cts = new CancellationTokenSource();
                        // The poll loop runs on a thread-pool thread. While not held, it sends
                        // "Stat" through WaitForAnswer, which can take up to about 3 s, then waits
                        // 100 ms. While held, it only clears bw_busy so that Send may proceed.
                        this.checkConnectionTask = Task.Run(async () =>
                        {
                            while (true)
                            {
                                try
                                {
                                    // Reading bw_halt once means the same value decides both
                                    // whether to poll and how the loss check below treats
                                    // lastState.
                                    bool onHold = bw_halt;
                                    if (!onHold)
                                    {
                                        bw_busy = true;
                                        this.lastState = await WaitForAnswer("Stat");
                                    }
                                    else
                                    {
                                        bw_busy = false;
                                    }

                                    // A lost connection is either a closed port or an unheld poll
                                    // that returned an empty string, which WaitForAnswer gives
                                    // back after 3 s without a matching line or after an
                                    // exception. While held, only IsOpen is checked.
                                    if (!serialPort.IsOpen || (!onHold && (lastState == null || lastState == "")))
                                    {
                                        // Fehler - Verbindung verloren
                                        if (this.serialPort != null && this.serialPort.IsOpen)
                                        {
                                            this.serialPort.Close();
                                        }
                                        this.serialPort = null;
                                        this.cts = null;
                                        this.checkConnectionTask = null;
                                        // WPF controls and the dialog host may only be touched on
                                        // the UI thread, so the error dialog and IsConnected are
                                        // set through the dispatcher.
                                        Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            this.window.dialog_error.Visibility = Visibility.Visible;
                                            this.viewModel.IsConnected = false;
                                        });
                                        // Leaving the loop ends the task; a new loop starts only
                                        // with a new Connect.
                                        break;
                                    }
                                }
                                catch
                                {
                                }

                                // Disconnect cancels this token, and the resulting exception from
                                // the delay is outside the try block, so it ends the task instead
                                // of being swallowed.
                                await Task.Delay(100, cts.Token).ConfigureAwait(false);
                            }
                        }, cts.Token);

                        // Überwachung läuft
                        this.viewModel.IsConnected = true;
                        // Returning here skips the Disconnect below, so the port stays open for
                        // the poll loop and for Send.
                        return;
                    }
                }
            }
            catch
            {
                // nicht vorhanden
            }

            // da diese Schnittstelle offensichtlich nicht gewählt worden ist
            // schließen
            this.Disconnect();

        }

        /// <summary>
        /// Stops polling and closes the port. Every step checks for null, so it can run when
        /// nothing is connected, as Connect does after a failed probe.
        /// </summary>
        public void Disconnect()
        {
            // Überwachung stoppen
            if (this.cts != null)
            {
                // Cancel is called before the using block disposes the source, so the poll loop's
                // pending delay sees the cancellation.
                using (this.cts)
                {
                    this.cts.Cancel();
                }
                this.cts = null;
            }
            // The task is not awaited; it ends at its next delay, when it sees the cancelled
            // token.
            this.checkConnectionTask = null;

            // Verbindung trennen
            if (this.serialPort != null)
            {
                if (this.serialPort.IsOpen)
                {
                    this.serialPort.Close();
                }
            }
            this.serialPort = null;
        }

        /// <summary>
        /// Sends cmd and reads lines until one contains the command tag, for at most about 3 s, and
        /// returns the text after the reply's first colon. It returns an empty string on timeout or
        /// on any exception, and callers treat that as "no answer".
        /// </summary>
        private async Task<String> WaitForAnswer(String cmd)
        {
            try
            {
                // Bei unterschiedlichen Antworten ist nur der erste Teil des Kommandos maßgebend
                int index = cmd.LastIndexOf(' ');
                String cmd_tag = cmd;
                // The tag is the command up to its last space, so replies that echo different
                // arguments still match. For example, "pos I 80" gives the tag "pos I", "IH O 75"
                // gives "IH O", and "Stat" has no space and stays whole.
                if (index > 0 && index < cmd.Length)
                {
                    cmd_tag = cmd.Substring(0, index);
                }

                // max 3 Sekunden damit beschäftigen
                this.serialPort.DiscardOutBuffer();
                this.serialPort.DiscardInBuffer();
                DateTime startTime = DateTime.Now;
                this.serialPort.WriteLine(cmd);

                while ((DateTime.Now - startTime).TotalMilliseconds < 3000)
                {
                    await Task.Delay(10);
                    String answer;
                    try
                    {
                        // This can block for up to the one-second ReadTimeout. Because the 3 s
                        // limit is only checked at the top of the loop, one call can run a little
                        // past 3 s, and a timeout leads to a resend, so about three attempts fit.
                        answer = this.serialPort.ReadLine();
                    }
                    catch
                    {
                        // Versuch es noch einmal
                        this.serialPort.DiscardOutBuffer();
                        this.serialPort.DiscardInBuffer();
                        this.serialPort.WriteLine(cmd);
                        continue;
                    }

                    // Lines that do not contain the tag are skipped and reading goes on.
                    if (answer != null && answer.Contains(cmd_tag))
                    {
                        answer = answer.TrimEnd('\n', '\r');
                        index = answer.IndexOf(':');
                        // ReadLine has already removed the "\r" and TrimEnd drops any stray line
                        // ends. For example, the line "pos I:80" has its colon at index 5 and
                        // yields "80". A colon at the start or end leaves the whole line as the
                        // result.
                        if (index > 0 && index < answer.Length - 1)
                        {
                            answer = answer.Substring(index + 1);
                        }
                        return answer;
                    }
                }

            }
            catch
            {
                // nicht vorhanden
            }
            return "";
        }

        /// <summary>
        /// Pauses polling, sends one command and, if asked, returns its answer; otherwise it
        /// returns an empty string. Without an answer, it waits 100 ms after writing and then
        /// clears both buffers, so the device's reply is dropped rather than read by the next
        /// exchange.
        /// </summary>
        private async Task<String> Send(String cmd, bool expectAnswer)
        {
            // Aufruf von außen - BackgroundWorker anhalten
            bw_halt = true;
            // bw_busy is cleared only by the poll loop, on its next pass after bw_halt is set.
            // That can take up to its 100 ms delay plus any "Stat" exchange still running.
            while (bw_busy)
            {
                // noch beschäftigt - kurz warten
                await Task.Delay(10);
            }

            try
            {
                // Kommando senden
                if (expectAnswer)
                {
                    return await WaitForAnswer(cmd);
                }
                else
                {
                    this.serialPort.WriteLine(cmd);
                    await Task.Delay(100);
                    // Whatever the device sent in reply within the 100 ms is discarded here.
                    this.serialPort.DiscardOutBuffer();
                    this.serialPort.DiscardInBuffer();

                }
            }
            catch
            {
                // Verbindung verloren?
            }
            finally
            {
                // Aufruf von außen beenden - BackgroundWorker wieder starten
                bw_halt = false;
            }
            return "";
        }

        /// <summary>
        /// Loads the command list for the given mode from the resources, sends each line and waits
        /// for its reply, then reads both positions and the mode flags back into the view. Modes 0
        /// to 5 map to the 0 N to 250 N lists, matching the force labels in ViewModel.Mode; any
        /// other value uses the 300 N list.
        /// </summary>
        public async Task LoadParameter(int mode)
        {
            this.viewModel.IsActive = false;

            String[] commands;
            switch (mode)
            {
                case 0:
                    // The resource text is split on Environment.NewLine and blank lines are
                    // dropped. Lines separated by a different line ending would stay joined and be
                    // sent as one command.
                    commands = Kuli.Properties.Resources._0N_o_Pos.Split(new String[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    break;
                case 1:
                    commands = Kuli.Properties.Resources._50N_o_Pos.Split(new String[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    break;
                case 2:
                    commands = Kuli.Properties.Resources._100N_o_Pos.Split(new String[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    break;
                case 3:
                    commands = Kuli.Properties.Resources._150N_o_Pos.Split(new String[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    break;
                case 4:
                    commands = Kuli.Properties.Resources._200N_o_Pos.Split(new String[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    break;
                case 5:
                    commands = Kuli.Properties.Resources._250N_o_Pos.Split(new String[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    break;
                default:
                    commands = Kuli.Properties.Resources._300N_o_Pos.Split(new String[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    break;
            }

            // einzelnen Kommandos ausführen
            foreach (String cmd in commands)
            {
                // Replies are not checked; a command that gets no answer still costs up to about 3
                // s before the next one is sent.
                await this.Send(cmd, true);
            }
            // Positions are read before the mode flags; each step needs the serial connection to
            // be open.
            await this.ReadPos();
            await this.InitMode();

            this.viewModel.IsActive = true;
        }

        /// <summary>
        /// Reads the 16-character mode string and copies four of its characters into the view. It
        /// retries while the reply has another length, starting no new attempt after 1 s, so an
        /// unanswered "mode" leaves the view unchanged.
        /// </summary>
        public async Task InitMode()
        {
            // max 1 Sekunde damit beschäftigen
            DateTime startTime = DateTime.Now;
            while ((DateTime.Now - startTime).TotalMilliseconds < 1000)
            {
                string modus = await this.Send("mode", true);
                // Only a 16-character reply is used; an empty or short one cannot be indexed
                // safely.
                if (modus.Length == 16)
                {
                    // The radio flags are set in the order null, halten, fortfahren, so if several
                    // characters are '1', the last one set wins. For example, "1" at both 4 and 6
                    // selects fortfahren. A '0' never clears another button's selection.
                    this.viewModel.IsChecked_Position = (modus[3] == '1');
                    this.viewModel.IsRadioButton_null = (modus[4] == '1');
                    this.viewModel.IsRadioButton_halten = (modus[5] == '1');
                    this.viewModel.IsRadioButton_fortfahren = (modus[6] == '1');
                    return;
                }
            }
        }

        /// <summary>
        /// Gets the conversion factor from device position values to millimetres. It divides the
        /// "mmpu" reply by 42; when the reply cannot be parsed, including an empty one, it uses
        /// 0.15 instead.
        /// </summary>
        private async Task<double> GetMMPU()
        {
            double mmpu;
            try
            {
                mmpu = Convert.ToDouble(await this.Send("mmpu", true)) / 42;
            }
            catch
            {
                mmpu = 0.15;
            }
            return mmpu;
        }

        /// <summary>
        /// Turns a millimetre position into the argument text for a "pos" command and also returns
        /// the factor used. A pos of -1 means "read only", which gives an empty argument.
        /// </summary>
        private async Task<Tuple<String, double>> GetPositionValue(double pos)
        {
            double mmpu = await this.GetMMPU();

            String para = "";
            if (pos != -1)
            {
                // Convert.ToInt32 rounds to the nearest integer, with halves going to the even
                // one. For example, 12 mm at 0.15 gives 80, and 50 mm gives 333, which is clamped
                // to 280.
                int val = Convert.ToInt32(pos / mmpu);
                if (val > 280)
                {
                    val = 280;
                }
                else if (val < 0)
                {
                    val = 0;
                }
                // The leading space separates the value from "pos I" or "pos O", which is also how
                // WaitForAnswer finds the tag.
                para = " " + val.ToString();
            }

            return new Tuple<String, double>(para, mmpu);
        }

        /// <summary>
        /// Sends "pos I" with an optional value and writes the reply, converted to millimetres,
        /// into StartPosition; the ViewModel setter rounds it to 2 decimals. A reply that cannot be
        /// parsed becomes 0, so the position shows 0.
        /// </summary>
        public async Task SendStartPos(double pos = -1)
        {
            Tuple<String, double> value = await this.GetPositionValue(pos);
            String pos_s = await this.Send("pos I" + value.Item1, true);
            int p = 0;
            try
            {
                p = Convert.ToInt32(pos_s);
            }
            catch
            { }
            // The factor comes from the same GetPositionValue call, so a reply of "80" with 0.15
            // shows 12.
            this.viewModel.StartPosition = p * value.Item2;
        }

        /// <summary>
        /// Same as SendStartPos but with "pos O" and StoppPosition.
        /// </summary>
        public async Task SendStoppPos(double pos = -1)
        {
            Tuple<String, double> value = await this.GetPositionValue(pos);
            String pos_s = await this.Send("pos O" + value.Item1, true);
            int p = 0;
            try
            {
                p = Convert.ToInt32(pos_s);
            }
            catch
            { }
            this.viewModel.StoppPosition = p * value.Item2;
        }

        /// <summary>
        /// Both calls pass no value, so they only query. Each one asks the device for "mmpu" again.
        /// </summary>
        private async Task ReadPos()
        {
            await this.SendStartPos();
            await this.SendStoppPos();
        }
        
        // Programm Befehle
        public async Task Einlernen()
        {
            // Sends "tch" without waiting for a reply, then follows the character at index 2 of
            // lastState: first while it is '1', then while it is '0', with both phases sharing one
            // 5 s budget from startTime. Afterwards it reads both positions back. lastState
            // changes only through the poll loop, at most about every 100 ms.
            this.viewModel.IsActive = false;

            // Einlernfahrt starten
            DateTime startTime = DateTime.Now;
            // Send pauses polling only while it runs, so the loops below see fresh "Stat" replies
            // once it returns.
            await this.Send("tch", false);
            // startet die Einlernfahrt - warten, bis Fahrt beginnt - aber max 5 Sekunden
            while (this.lastState.Substring(2,1) == "1" && (DateTime.Now - startTime).TotalMilliseconds < 5000)
            {
                // Leaves this loop once index 2 stops being '1' or the 5 s have passed.
                await Task.Delay(10);
            }
            // warten, bis Fahrt beendet ist - aber max 5 Sekunden
            while (this.lastState.Substring(2,1) == "0" && (DateTime.Now - startTime).TotalMilliseconds < 5000)
            {
                // Leaves this loop when index 2 leaves '0' or when the shared 5 s from startTime
                // run out, whichever comes first.
                await Task.Delay(50);
            }

            // Position eintragen
            await ReadPos();

            this.viewModel.IsActive = true;
        }

        public async Task Referenzfahrt()
        {
            // Same sequence as Einlernen, but started with the "Ref" command.
            this.viewModel.IsActive = false;

            // Referenzfahrt starten
            DateTime startTime = DateTime.Now;
            // Sent without reading a reply; any reply is dropped by Send.
            await this.Send("Ref", false);
            // startet die Referenzfahrt - warten, bis Fahrt beginnt - aber max 5 Sekunden
            while (this.lastState.Substring(2,1) == "1" && (DateTime.Now - startTime).TotalMilliseconds < 5000)
            {
                await Task.Delay(10);
            }
            // warten, bis Fahrt beendet ist - aber max 5 Sekunden
            while (this.lastState.Substring(2,1) == "0" && (DateTime.Now - startTime).TotalMilliseconds < 5000)
            {
                await Task.Delay(50);
            }

            // Position eintragen
            await this.ReadPos();

            this.viewModel.IsActive = true;
        }

        public async Task Ueberpruefen()
        {
            // Starts or completes a move depending on lastState, waits up to 5 s for it, then
            // reads the travel time ("vtim") and travel distance ("vweg") into the view.
            this.viewModel.IsActive = false;
            DateTime startTime = DateTime.Now;
            // Index 5 of lastState decides which command is sent and which character is then
            // watched.
            if (this.lastState.Substring(5,1) == "1")
            {
                // Aktion Start ist aktiv - Kuli fährt im Moment nach i
                // Startposition der Zielposition überlassen
                await Send("0", false);
                // startet den Kuli nach o - warten, bis die Fahrt fertig ist - aber max 5 Sekunden
                while (this.lastState.Substring(6,1) == "0" && (DateTime.Now - startTime).TotalMilliseconds < 5000)
                {
                    // Waits while index 6 of lastState is '0', for at most 5 s from startTime.
                    await Task.Delay(10);
                }
            }
            else
            {
                // Fahrt lässt sich noch verändern - Kurzueberpr starten
                await Send("1", false);
                // startet den Kuli - warten, bis die Fahrt fertig ist - aber max 5 Sekunden
                while (this.lastState.Substring(5,1) == "0" && (DateTime.Now - startTime).TotalMilliseconds < 5000)
                {
                    // Waits while index 5 of lastState is '0', for at most 5 s from startTime.
                    await Task.Delay(10);
                }
            }

            // Fahrzeit abfragen
            int value;
            try
            {
                // An empty or non-numeric reply becomes 0 ms.
                value = Convert.ToInt32(await this.Send("vtim", true));
            }
            catch
            {
                value = 0;
            }
            this.viewModel.Parameter_Verfahrzeit = value;
            // Black replaces the grey brush that the Mode setter applies to its default travel
            // time.
            this.viewModel.VerfahrzeitTextBrush = Brushes.Black;

            // Weg abfragen
            double mmpu = await this.GetMMPU();
            try
            {
                // The "vweg" reply is in device units; multiplying by mmpu gives millimetres. For
                // example, 120 at 0.15 gives 18.
                value = Convert.ToInt32(await this.Send("vweg", true));
            }
            catch
            {
                value = 0;
            }
            // Overwrites the start/stop difference; the next change to StartPosition or
            // StoppPosition replaces this value and turns it grey again.
            this.viewModel.Parameter_Weg = value * mmpu;
            this.viewModel.WegTextBrush = Brushes.Black;

            this.viewModel.IsActive = true;
        }

        public async Task Speichern()
        {
            // Sends "stou" with no reply read; Send drops any reply.
            this.viewModel.IsActive = false;

            await Send("stou", false);

            this.viewModel.IsActive = true;
        }

        public async Task SetHaltekraft(bool isOn)
        {
            // Writes a holding value for the current Mode to "IH I" and then "IH O", retrying each
            // until the reply parses to the same number. Only when both confirm is
            // IsChecked_Haltekraft updated; otherwise it keeps its old value. When isOn is false,
            // 0 is written.
            this.viewModel.IsActive = false;
            int val = 0;
            if (isOn)
            {
                // Mode 0 and 1 both use 50, and any Mode above 5 uses 300. For example, Mode 2
                // sends "IH I 75".
                switch (this.viewModel.Mode)
                {
                    case 0: val = 50; break;
                    case 1: val = 50; break;
                    case 2: val = 75; break;
                    case 3: val = 100; break;
                    case 4: val = 150; break;
                    case 5: val = 200; break;
                    default: val = 300; break;
                }
            }
            DateTime startTime = DateTime.Now;
            // Starting at -1 can never equal val, which is 0 or more, so a loop with no readable
            // reply leaves the check below false.
            int ret = -1;
            while ((DateTime.Now - startTime).TotalMilliseconds < 1000)
            {
                try
                {
                    // A reply that cannot be parsed keeps ret at its previous value and leads to
                    // another attempt while time remains. Each attempt can take up to about 3 s,
                    // because the 1 s limit is checked only between attempts.
                    ret = Convert.ToInt32(await this.Send("IH I " + val.ToString(), true));
                }
                catch
                { }
                if (ret == val)
                {
                    break;
                }
            }
            // The "IH O" phase runs only after "IH I" echoed the value.
            if (ret == val)
            {
                startTime = DateTime.Now;
                // The timer and ret are reset, so the "IH O" phase has its own second and cannot
                // pass on the "IH I" result.
                ret = -1;
                while ((DateTime.Now - startTime).TotalMilliseconds < 1000)
                {
                    try
                    {
                        ret = Convert.ToInt32(await this.Send("IH O " + val.ToString(), true));
                    }
                    catch
                    { }
                    if (ret == val)
                    {
                        break;
                    }
                }
                
                if (ret == val)
                {
                    // The checkbox is ticked only when a value above 0 was confirmed, which is
                    // whenever isOn was true.
                    this.viewModel.IsChecked_Haltekraft = (val > 0);
                }
            }

            this.viewModel.IsActive = true;
        }

        public async Task SetPositionMode(bool isOn)
        {
            // Reads the 16-character mode string, sets character 3 to '1' or '0', and writes it
            // back with "mode <string>" until the device echoes it. It does not update
            // IsChecked_Position; InitMode reads that flag.
            this.viewModel.IsActive = false;

            DateTime startTime = DateTime.Now;
            String modus = "";
            // Both the read and the write loop measure time from the same startTime, so together
            // they start no new attempt after about 1 s.
            while ((DateTime.Now - startTime).TotalMilliseconds < 1000)
            {
                modus = await this.Send("mode", true);
                if (modus.Length == 16)
                {
                    break;
                }
            }
            if (modus.Length == 16)
            {
                StringBuilder buf = new StringBuilder(modus);
                // Index 3 is the same character InitMode maps to IsChecked_Position.
                buf[3] = (isOn) ? '1' : '0';
                modus = buf.ToString();
                // A write counts as done only when the reply after the colon equals the whole new
                // string.
                while ((DateTime.Now - startTime).TotalMilliseconds < 1000)
                {
                    if (await this.Send("mode " + modus, true) == modus)
                    {
                        break;
                    }
                }
            }

            this.viewModel.IsActive = true;
        }

        public async Task SetBlockMode(bool fortfahren, bool halten, bool isNull)
        {
            // Same read-modify-write as SetPositionMode, but for indexes 4 to 6, which InitMode
            // maps to null, halten and fortfahren. Each flag is written as given, so several can
            // be '1' at once.
            this.viewModel.IsActive = false;

            DateTime startTime = DateTime.Now;
            String modus = "";
            while ((DateTime.Now - startTime).TotalMilliseconds < 1000)
            {
                modus = await this.Send("mode", true);
                if (modus.Length == 16)
                {
                    break;
                }
            }
            if (modus.Length == 16)
            {
                StringBuilder buf = new StringBuilder(modus);
                // Indexes 6, 5 and 4 match the order InitMode uses to read fortfahren, halten and
                // null.
                buf[6] = (fortfahren) ? '1' : '0';
                buf[5] = (halten) ? '1' : '0';
                buf[4] = (isNull) ? '1' : '0';
                modus = buf.ToString();
                while ((DateTime.Now - startTime).TotalMilliseconds < 1000)
                {
                    if (await this.Send("mode " + modus, true) == modus)
                    {
                        break;
                    }
                }
            }

            this.viewModel.IsActive = true;
        }
    }
}
