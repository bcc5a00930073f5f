using Custom.CeFCom;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using RenvaNex;
using RenvaNex.Entity;

namespace RenvaNex
{
    /// <summary>
    /// Logica di interazione per MainWindow.xaml
    /// </summary>
    /// 
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            uLogger.initLogger();
            InitializeComponent();
            RadioButtonSeriali.IsChecked = Settings.Default.Seriale;
            RadioButtonEthernet.IsChecked = Settings.Default.Eth;
            Ip.Text = Settings.Default.Ip;
            Porta.Text = Settings.Default.Porta.ToString();

            // This runs inside the constructor, so a failed connection shows its message before
            // the window appears.
            Start();

        }

        private void Start()
        {
            string ip = Settings.Default.Ip;
            int porta = Settings.Default.Porta;

            // Only Eth is read here. When it is false the serial port is used, whatever Seriale
            // holds.
            if (Settings.Default.Eth)
            {
                try
                {
                    var ok = HelperMidedex.OpenEth(ip, porta);

                    if (!ok)
                    {
                        EthBox.Fill = Brushes.Red;
                        System.Windows.Forms.MessageBox.Show("Connessione non riuscita. Controllare i parametri o la connessione");
                    }
                    if (ok)
                    {
                        EthBox.Fill = Brushes.Green;
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                    // This leaves without calling Watch, so no folder is watched. A plain false
                    // from OpenEth still goes on to Watch.
                    return;
                }
            }
            else
            {
                HelperMidedex.OpenCOM(Settings.Default.BaudRate,
                                    Settings.Default.DataBit,
                                    Settings.Default.StopBit,
                                    Settings.Default.Parity,
                                    Settings.Default.COM,
                                    Settings.Default.Handshake,
                                    Settings.Default.DTR,
                                    Settings.Default.RTS);

            }
            Watch();

        }

        List<FileSystemWatcher> watchList = new List<FileSystemWatcher>();


        object fileLock = new object();

        void Watch()
        {
            //watch

            string percorso = Settings.Default.Percorso;
            // The subfolders must exist before OnCreated moves files into them. Folders that
            // already exist are left as they are.
            System.IO.Directory.CreateDirectory(percorso);
            System.IO.Directory.CreateDirectory(percorso + "/ELABORATI");
            System.IO.Directory.CreateDirectory(percorso + "/ERRORI");

            // There is one watcher per pattern, since a watcher's Filter takes a single pattern.
            var patterns = new string[] { "*FISC.txt", "*.VUL" };
            // The window keeps its watchers, and a second call (Salva) replaces those of the first.
            watchList.ForEach(w => w.Dispose());
            watchList.Clear();

            foreach (var pattern in patterns)
            {
                var watcher = new FileSystemWatcher();
                watcher.Path = percorso;
                // Only Created is handled, so a file renamed into the folder is not processed.
                watcher.NotifyFilter = NotifyFilters.FileName;
                watcher.Filter = pattern;
                watcher.Created += OnCreated;
                watcher.EnableRaisingEvents = true;
                watchList.Add(watcher);
            }
        }

        void OnCreated(object sender, FileSystemEventArgs e)
        {
            // Watcher events arrive on pool threads. The lock keeps the commands of two files from
            // interleaving at the printer.
            lock (fileLock)
            {
                FileInfo fileInfo = new FileInfo(e.FullPath);
                var op = HelperMidedex.LeggiFile(e).Split(new string[] { "\n", "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

                op = FixCodiceFiscale(op);

                bool hasError = false;
                //Ciclo  di chiamate
                foreach (string c in op)
                {
                    // The first failed line stops the loop, and later lines are not sent.
                    MidedexResponse response = HelperMidedex.MidedexToCustom(c);

                    if (!response.Success)
                    {
                        hasError = true;
                        break;
                    }
                }


                //se errore in arrivo rimuovo, se no = fatto il suo dovere e quindi metto su elaborati e dico che è andato testo

                if (hasError)
                {

                    var outputDir = Settings.Default.Percorso + "\\ERRORI\\" + fileInfo.Name;
                    uLogger.WriteToLogger(LogEventLevel.Error, "File in errore: " + outputDir);

                    try
                    {
                        // MoveTo throws if the name already exists in ERRORI. The file then stays
                        // in the watched folder.
                        fileInfo.MoveTo(outputDir);

                    }
                    catch (Exception ex)
                    {
                        uLogger.WriteToLogger(LogEventLevel.Error, ex.Message);
                    }
                }
                else
                {
                    var outputDir = Settings.Default.Percorso + "\\ELABORATI\\" + fileInfo.Name;
                    uLogger.WriteToLogger(LogEventLevel.Information, "Elaborato file : " + outputDir);
                    try
                    {
                        fileInfo.MoveTo(outputDir);
                    }
                    catch (Exception ex)
                    {
                        uLogger.WriteToLogger(LogEventLevel.Error, ex.Message);
                    }
                }

            }

        }

        /// <summary>
        /// CORREGGE LE POSIZIONI CODICE FISCALE
        /// </summary>
        string[] FixCodiceFiscale(string[] midedexLines)
        {
            //ho creato nuovo variabile, perche' non sempre il codice fiscale arrivava nella posizione giusta, adesso costruisco secondo elenco copiando linee piu' copia codice fiscale a posto giusto
            string[] reorderedLines = new string[midedexLines.Length];
            //variabile che contiene la linea del codice fiscale del cliente
            string customerFiscLine = null;
            //variabile che priende la posizione della linea di sotto totale ricevuta
            int subTotIndex = -1;


            // The last line is never scanned, so a marker there is not recognised; it is copied
            // after the loop. Example with the subtotal before the fiscal code: A, SUB, B, FIS, C,
            // END becomes A, FIS, SUB, B, C, END.
            for (int i = 0; i < reorderedLines.Length - 1; i++)
            {
                if (midedexLines[i].StartsWith("F:SUB:TOT"))
                    subTotIndex = i;
                else if (midedexLines[i].StartsWith("F:SCO:FIS") && subTotIndex != -1)
                {
                    customerFiscLine = midedexLines[i];
                    continue; // ESCO CODICE FISCALE CLIENTE DALL'ARRAY PERCHE' IL MESSAGGIO VIENE SOSTITUITO DOPO LA CHIUSURA DEL SUB TOTALE
                }

                // From the subtotal up to the fiscal line, lines move down one place to fill the
                // slot the removed line left.
                reorderedLines[subTotIndex == -1 || customerFiscLine != null ? i : i + 1] = midedexLines[i];

            }

            // Without both markers the input comes back unchanged, and an empty array takes this
            // path too. A fiscal line before the subtotal is already in place and is kept there.
            if (customerFiscLine == null || subTotIndex == -1) return midedexLines;

            reorderedLines[reorderedLines.Length - 1] = midedexLines[midedexLines.Length - 1];
            reorderedLines[subTotIndex] = customerFiscLine;

            return reorderedLines;
        }


        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Settings.Default.Ip = Ip.Text;
            // If parsing fails, the stored port keeps its old value.
            if (int.TryParse(Porta.Text, out int porta))
            {
                Settings.Default.Porta = porta;
            }
            Settings.Default.Seriale = (bool)RadioButtonSeriali.IsChecked;
            Settings.Default.Eth = (bool)RadioButtonEthernet.IsChecked;

            // Start reads Settings.Default, so the values are assigned before reconnecting.
            Settings.Default.Save();

            Start();

        }
    }
}
