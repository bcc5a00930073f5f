/*
 * Loads the saved connection settings into the form and opens an Ethernet or serial connection
 * through HelperMidedex. It then watches a folder for writes to files ending in FISC.txt and
 * replays their lines as commands. The button stores the edited address, port and link choice,
 * which take effect only on the next start.
 */
using System;
using System.Windows;


namespace RenvaNex
{


    /// <summary>
    /// Logica di interazione per MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            RadioButtonSeriali.IsChecked = Settings.Default.Seriale;
            RadioButtonEthernet.IsChecked = Settings.Default.Eth;
            Ip.Text = Settings.Default.Ip;
            Porta.Text = Settings.Default.Porta.ToString();
            this.Start();
        }

        /// <summary>
        /// If opening Ethernet throws, the message is shown and the method returns before the
        /// folder is watched.
        /// </summary>
        private void Start()
        {
            string ip = Settings.Default.Ip;
            int porta = Settings.Default.Porta;
            if (Settings.Default.Eth)
            {
                try
                {
                    MessageBox.Show(HelperMidedex.OpenEth(ip, porta).ToString());
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                    return;
                }

            }
            else
            {
                HelperMidedex.OpenCOM(
                    Settings.Default.BaudRate,
                    Settings.Default.DataBit,
                    Settings.Default.StopBit,
                    Settings.Default.Parity,
                    Settings.Default.COM,
                    Settings.Default.Handshake,
                    Settings.Default.DTR,
                    Settings.Default.RTS
                    );
            }
            this.Watch();
        }

        private System.IO.FileSystemWatcher watcher;


        private void Watch()
        {
            string percorso = Settings.Default.Percorso;
            // Creates the folder when it is missing so the watcher can be pointed at it.
            System.IO.Directory.CreateDirectory(percorso);
            watcher = new System.IO.FileSystemWatcher();
            watcher.Path = percorso;
            // Only last-write changes raise events, and only for names ending in FISC.txt.
            watcher.NotifyFilter = System.IO.NotifyFilters.LastWrite;
            watcher.Filter = "*FISC.txt";
            watcher.Changed += new System.IO.FileSystemEventHandler(this.OnChanged);
            watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// One counter is shared by every watched file; only every second change event is
        /// processed.
        /// </summary>
        private int _watcherEventFiredCounter = 0;

        private void OnChanged(object sender, System.IO.FileSystemEventArgs e)
        {
            // Events 1, 3, 5 and so on are ignored, and event 2 resets the count, so each
            // processed read needs two change events.
            _watcherEventFiredCounter++;
            if (_watcherEventFiredCounter != 2)
            {
                return;
            }
            _watcherEventFiredCounter = 0;

            // Reads the whole file and sends each non-empty line, in order, to MidedexToCustom.
            // This handler runs on the watcher's thread, not on the UI thread.
            var read = System.IO.File.ReadAllText(e.FullPath);
            string[] commands = read.Split(new string[] { "\n", "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string cmd in commands)
            {
                HelperMidedex.MidedexToCustom(cmd);
            }
        }

        /// <summary>
        /// The port is saved only when it parses as an integer. The IP and both radio states are
        /// saved as entered, and Save persists them for the next start.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Settings.Default.Ip = Ip.Text;
            //ip

            //porta
            if (int.TryParse(Porta.Text, out var p))
            {
                Settings.Default.Porta = p;
            }


            //selezione eth o seriale
            Settings.Default.Seriale = RadioButtonSeriali.IsChecked.Value;
            Settings.Default.Eth = RadioButtonEthernet.IsChecked.Value;

            Settings.Default.Save();
            MessageBox.Show("chiudi e riapri l'applicazione per rendere effettive le modifiche");
        }
    }
}
