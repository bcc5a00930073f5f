/*
 * Converts colon-separated command text into Custom printer packets and sends them over one shared
 * CeFCom connection, which OpenEth or OpenCOM must create first. MidedexToCustom splits the text
 * and routes it by its first field to a fiscal, display or generic converter. The converter
 * returns a packet string, which is empty for commands that only change state or that send their
 * own packets. Each packet goes through WriteAndRead, which writes and then reads, reconnecting
 * and retrying, and marks the response failed if the reply carries an ERR code. Static fields
 * carry receipt state between calls (subtotal flag, last department, expected document type), so
 * commands must arrive in receipt order.
 */
using Custom.CeFCom;
using Custom.CeFCom.Enums;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using RenvaNex.Entity;

namespace RenvaNex
{
    public static class HelperMidedex
    {
        /// <summary>
        /// Three-digit department of the last sale line built by OperazioneFiscale_3301. It is
        /// cleared when a fiscal receipt opens and is read by ScontoSuRiga.
        /// </summary>
        private static string UltimoRepartoBattuto = "";
        /// <summary>
        /// First display row, held from a TX1 until the following TX2 so that both rows go out
        /// together as one 40-character packet.
        /// </summary>
        private static string CurrentDisplayLine = "";
        /// <summary>
        /// Document type the current command sequence should produce. The OPN commands set it, END
        /// clears it, and after each sent packet it is compared with the document the printer
        /// reports as open.
        /// </summary>
        private static DocumentTypes? expectedDocument = null;
        /// <summary>
        /// Status query packet sent by DocumentStatus.
        /// </summary>
        private static string STATUS_SCONTRINO = "1012";
        /// <summary>
        /// Set while EndCurrentTransaction runs, so a nested call does nothing. CustomReconnect
        /// also clears it.
        /// </summary>
        private static bool _alreadyEnding = false;
        /// <summary>
        /// One-shot flag. The lottery command sets it so that the document check in MidedexToCustom
        /// is skipped once, and that check clears it again.
        /// </summary>
        static bool _skipForLottery = false;
        /// <summary>
        /// True from SUB:TOT until the next fiscal SCO:OPN. While it is set, receipt text lines go
        /// out as 3012 packets instead of 3002.
        /// </summary>
        static bool _subtotale = false;

        /// <summary>
        /// Gates the document-type check in MidedexToCustom; the check runs only while this is
        /// true.
        /// </summary>
        static bool terzaGen = false;

        /// <summary>
        /// Single printer connection used by every send. OpenEth, OpenCOM and CustomReconnect
        /// replace it.
        /// </summary>
        private static CeFCom _CeFCom;

        /// <summary>
        /// Signature shared by the CeFCom read call and DecoratedCEFWrite, so that CEFTransmission
        /// can retry either one the same way.
        /// </summary>
        private delegate int CEFOperation(string command, out string read);

        /// <summary>
        /// Set while LeggiFile is reading; another LeggiFile call waits in 50 ms steps until it
        /// clears.
        /// </summary>
        static bool fileInLettura = false;

        /// <summary>
        /// Reads the whole file named in the watcher event and returns its text. Every failure is
        /// logged and the read is retried without limit, so the caller blocks until a read
        /// succeeds.
        /// </summary>
        public static string LeggiFile(FileSystemEventArgs e)
        {
            FileInfo fileInfo = new FileInfo(e.FullPath);
            while (true)
            {
                try
                {
                    if (fileInLettura == true)
                    {
                        Thread.Sleep(50);
                        continue;
                    }

                    fileInLettura = true;
                    string fileContent;

                    using (StreamReader sr = File.OpenText(fileInfo.FullName))
                    {
                        fileContent = sr.ReadToEnd();
                    }

                    uLogger.WriteToLogger(LogEventLevel.Information, "Letto file: " + fileInfo.Name);

                    return fileContent;
                }
                catch (IOException e1)
                {
                    uLogger.WriteToLogger(LogEventLevel.Error, "Errore di lettura file: " + e1.Message);
                    // An IOException, such as the file still being locked, is logged and the read
                    // is tried again.
                    continue;
                }
                catch (Exception e2)
                {
                    uLogger.WriteToLogger(LogEventLevel.Error, "Errore di eccezione generica: " + e2.Message);
                    continue;
                }
                finally
                {
                    // This also runs after the return, so each read ends with a 50 ms pause before
                    // the flag is released.
                    Thread.Sleep(50);
                    fileInLettura = false;
                }
            }
        }

        /// <summary>
        /// Converts one command line, sends the packet and returns a response whose Success,
        /// Message and ConvertedCommand describe the outcome. The text needs at least three
        /// colon-separated fields, or the indexing below throws before anything is sent.
        /// </summary>
        public static MidedexResponse MidedexToCustom(string ComandoMidedex)
        {
            string CustomPacket;

            MidedexResponse response = new MidedexResponse
            {
                Success = true,
                Message = "",
                OriginalCommand = ComandoMidedex,
                FailureReason = null
            };

            // Trailing whitespace such as a line ending is dropped first, so it does not end up in
            // the last field.
            ComandoMidedex = ComandoMidedex.TrimEnd();

            string[] comandoSplit = ComandoMidedex.Split(':');

            // The first field picks the converter: F for fiscal, D for display, anything else for
            // generic. It is upper-cased, so lower-case f and d match as well.
            string reparto = comandoSplit[0].ToUpper();
            string operazione = comandoSplit[2];

            if (reparto == "F")
            {
                CustomPacket = ConvertiComandoFiscale(comandoSplit, response);
            }
            else if (reparto == "D")
            {
                CustomPacket = ConvertiComandoDisplay(comandoSplit, response);
            }
            else
            {
                CustomPacket = ConvertiComandoGenerico(comandoSplit, response);
            }

            response.ConvertedCommand = CustomPacket;

            // An empty packet means the command only changed state or already sent its own
            // packets. In that case nothing is sent and no document check runs.
            if (CustomPacket != "")
            {
                try
                {
                    // An exception here is logged and fails the command.
                    Transmit(response);
                }
                catch (Exception e)
                {
                    uLogger.WriteToLogger(LogEventLevel.Warning, "Errore generico durante l'invio dei dati: " + e.Message);
                    response.Success = false;
                }

                if (response.Success == true)
                {
                    // After a successful send the printer is asked which document is open. If that
                    // differs from expectedDocument, the open document is closed and the command
                    // fails; both values must be known for the check to act.
                    if (terzaGen)
                    {
                        if (_skipForLottery == false)
                        {
                            uLogger.WriteToLogger(LogEventLevel.Debug, "Controllo conformità documento");
                            DocumentTypes? documentInEdition = OpenedDocument();

                            if (documentInEdition != null && expectedDocument != null && expectedDocument != documentInEdition)
                            {
                                EndCurrentTransaction();
                                response.Success = false;
                                response.Message = "Tipo documento errato";
                            }
                        }
                        else
                        {
                            // The lottery command skips this check once and clears the flag here.
                            _skipForLottery = false;
                        }
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Closes any existing connection, opens a new Ethernet one and returns whether the port is
        /// open; the numeric open result is only logged. CustomReconnect calls this with the saved
        /// address and port.
        /// </summary>
        public static bool OpenEth(string ip, int porta)
        {
            if (_CeFCom != null)
            {
                _CeFCom.CEFClose();
                _CeFCom = null;
            }

            _CeFCom = new CeFCom();
            _CeFCom.CurrentProtocol = ProtocolTypeEnum.Ethernet;
            _CeFCom.LogLevel = LogLevelEnum.OnlyError;
            int cefopen = _CeFCom.CEFOpenEth(ip, porta);
            uLogger.WriteToLogger(LogEventLevel.Debug, "Risultato connessione =" + cefopen);

            return _CeFCom.EthernetPortIsOpened;
        }

        /// <summary>
        /// Reports the Ethernet state of the current instance, so OpenEth or OpenCOM must have run
        /// first.
        /// </summary>
        public static bool isEthOpen()
        {
            return _CeFCom.EthernetPortIsOpened;
        }

        /// <summary>
        /// Closes and replaces the current instance. The returned text reports only whether the
        /// serial port opened.
        /// </summary>
        public static string OpenCOM(int baudRate, int dataBits, StopBits stopBits, Parity parity, string portName, Handshake handshake, bool dtr, bool rts)
        {
            _CeFCom?.CEFClose();
            _CeFCom = new CeFCom();
            _CeFCom.CEFOpen(baudRate, dataBits, stopBits, parity, portName, handshake, dtr, rts);
            return "Seriale Connessa: " + _CeFCom.SerialPortIsOpened;
        }

        /// <summary>
        /// Handles commands whose first field is neither F nor D. An unknown target or operation
        /// yields an empty packet, so nothing is sent.
        /// </summary>
        private static string ConvertiComandoGenerico(string[] comandoSplit, MidedexResponse response)
        {
            string CustomPacket = "";

            string commandTarget = comandoSplit[1].ToUpper();
            string operation = comandoSplit[2].ToUpper().TrimEnd();

            if (commandTarget == "SCO")
            {
                if (operation == "OPN")
                {
                    expectedDocument = DocumentTypes.Altro;
                    CustomPacket = "400140";
                }
                else if (operation == "TXT")
                {
                    // TXT prints at height 1 and TXD at height 4, both through the same 4003 text
                    // packet.
                    CustomPacket = TestoGenerico(comandoSplit[3], "4003", "1");
                }
                else if (operation == "TXD")
                {
                    CustomPacket = TestoGenerico(comandoSplit[3], "4003", "4");
                }
                else if (operation == "CLS")
                {
                    CustomPacket = "4004";
                }
            }
            else if (commandTarget == "EAN" && operation == "E13")
            {
                CustomPacket = printEanOnFiscal(comandoSplit[3]);
            }

            return CustomPacket;
        }

        /// <summary>
        /// Handles display commands. TX1 only stores its row, and TX2 adds its own row and sends
        /// both in one 7007 packet. Example: TX1 "CIAO" is padded to 20 characters, TX2 "TOTALE" is
        /// appended to make 26 characters, and the result is padded to 40 after 7007.
        /// </summary>
        private static string ConvertiComandoDisplay(string[] comandoSplit, MidedexResponse response)
        {
            string CustomPacket = "";
            string commandTarget = comandoSplit[1].ToUpper();
            string operation = comandoSplit[2].ToUpper().TrimEnd();

            if (commandTarget == "DIS")
            {

                // OPN and END only set or clear the expected document and send nothing.
                if (operation == "OPN")
                {
                    expectedDocument = DocumentTypes.Altro;
                }
                else if (operation == "TX1")
                {
                    CurrentDisplayLine = comandoSplit[3];

                    // Row one is forced to exactly 20 characters, so row two always starts at
                    // column 21.
                    if (CurrentDisplayLine.Length >= 20)
                    {
                        CurrentDisplayLine = CurrentDisplayLine.Substring(0, 20);
                    }
                    else
                    {
                        CurrentDisplayLine = CurrentDisplayLine.PadRight(20);
                    }
                }
                else if (operation == "TX2")
                {
                    // Row two is only truncated here; the final PadRight(40) fills it out. Without
                    // a preceding TX1, row two starts the display text.
                    string line2 = comandoSplit[3];

                    if (line2.Length >= 20)
                    {
                        line2 = line2.Substring(0, 20);
                    }

                    CurrentDisplayLine += line2;

                    CustomPacket = "7007" + CurrentDisplayLine.PadRight(40);
                    // Cleared so that the next TX1/TX2 pair starts fresh.
                    CurrentDisplayLine = "";
                }

                else if (operation == "END")
                {
                    expectedDocument = null;
                }
            }
            return CustomPacket;
        }

        /// <summary>
        /// Handles fiscal commands, keeping receipt state in the static fields. Each branch returns
        /// its packet. The ORT OPN and ORT END branches send their own packets and return an empty
        /// string.
        /// </summary>
        private static string ConvertiComandoFiscale(string[] comandoSplit, MidedexResponse response)
        {
            string CustomPacket = "";

            string commandTarget = comandoSplit[1].ToUpper();
            string operation = comandoSplit[2].ToUpper().TrimEnd();

            if (commandTarget == "SCO")
            {
                if (operation == "OPN")
                {
                    // Opening a receipt resets the subtotal and department state; no packet is
                    // sent for it.
                    _subtotale = false;
                    UltimoRepartoBattuto = "";
                    expectedDocument = DocumentTypes.Scontrino;
                }
                else if (operation == "COR")
                {
                    // COR builds a 3301 sale line with operation 1; MONO below uses the same
                    // layout with operation F.
                    CustomPacket = OperazioneFiscale_3301(GetMidedexRigaScontrino(comandoSplit), "1");
                }
                else if (operation == "TXT")
                {
                    // Text before the subtotal goes out as 3002, text after it as 3012.
                    if (!_subtotale)
                    {
                        CustomPacket = TestoGenerico(comandoSplit[3], "3002", "1");
                    }
                    else
                    {
                        CustomPacket = TestoGenerico(comandoSplit[3], "3012", "1");
                    }
                }
                else if (operation == "TXD")
                {
                    if (!_subtotale)
                    {
                        CustomPacket = TestoGenerico(comandoSplit[3], "3002", "4");
                    }
                    else
                    {
                        CustomPacket = TestoGenerico(comandoSplit[3], "3012", "4");
                    }
                }
                else if (operation == "STO" || operation == "SCO")
                {
                    CustomPacket = ScontoInCassa(GetMidedexRigaScontrino(comandoSplit));
                }
                else if (operation == "END")
                {
                    CustomPacket = "3013";
                    expectedDocument = null;
                }
                else if (operation == "OMA")
                {
                    // OMA parses the line but sends nothing.
                    GetMidedexRigaScontrino(comandoSplit);
                }
                else if (operation == "MONO")
                {
                    CustomPacket = OperazioneFiscale_3301(GetMidedexRigaScontrino(comandoSplit), "F");
                }
                else if (operation == "FIS")
                {
                    CustomPacket = CodiceFiscale(comandoSplit[3]);
                }
                else if (operation == "REG")
                {
                    CustomPacket = "4007";
                }
            }
            else if (commandTarget == "SUB")
            {
                if (operation == "PAG")
                {
                    MidedexPagamento midedexPagamento = new MidedexPagamento();
                    // The amount arrives in cents, so "1250" becomes 12.50. A zero amount produces
                    // no packet.
                    midedexPagamento.Importo = decimal.Parse(comandoSplit[3]) / 100;
                    midedexPagamento.Tender = Int32.Parse(comandoSplit[4]);

                    if (midedexPagamento.Importo != 0)
                    {
                        CustomPacket = PagamentoPrefissato(midedexPagamento);
                    }
                }
                else if (operation == "ABB")
                {
                    CustomPacket = ScontoSuRiga(comandoSplit[3]);
                }
                else if (operation == "TOT")
                {
                    // This also switches later text lines to 3012.
                    CustomPacket = "301121";
                    _subtotale = true;
                }
            }
            else if (commandTarget == "CAS")
            {
                if (operation == "CHS")
                {
                    CustomPacket = ChiusuraFiscale();
                }
                else if (operation == "APE")
                {
                    CustomPacket = AperturaCassetto();
                }
            }
            else if (commandTarget == "ORT")
            {
                if (operation == "OPN")
                {
                    // Two-step void. Step 0 asks the printer, and a '2' at index 4 of the reply
                    // means the document was not found. Step 1 performs the void. Both go through
                    // WriteAndRead, so a printer error fails the void, and one at step 0 stops it.
                    if (comandoSplit[3] == "ANNU")
                    {
                        expectedDocument = DocumentTypes.AnnulloRt;

                        CustomPacket = AnnulloDocumentoRT(comandoSplit, 0);

                        response.ConvertedCommand = CustomPacket;
                        WriteAndRead(response, out String returnedPacket);

                        if (!response.Success)
                        {
                            return "";
                        }

                        if (returnedPacket.Length > 4 && returnedPacket[4] == '2')
                        {
                            response.Success = false;
                            response.Message = "Impossibile effettuare l'annullo, documento non trovato";
                            response.FailureReason = FailureReasons.RtDocumentNotFound;
                            return "";
                        }

                        CustomPacket = AnnulloDocumentoRT(comandoSplit, 1);

                        response.ConvertedCommand = CustomPacket;
                        WriteAndRead(response, out returnedPacket);
                    }
                    else
                    {
                        // Steps 0 and 8 are sent in that order through WriteAndRead. A failed step,
                        // or a '2' at index 7 of its reply (document not found), stops the return.
                        int[] opeNum = { 0, 8 };
                        expectedDocument = DocumentTypes.ResoRt;

                        foreach (int iterator in opeNum)
                        {
                            CustomPacket = ResoRT(comandoSplit, iterator);

                            response.ConvertedCommand = CustomPacket;
                            string read;
                            WriteAndRead(response, out read);

                            Console.WriteLine("Reso: " + read);

                            if (!response.Success)
                            {
                                return "";
                            }

                            if (read.Length > 7 && read[7] == '2')
                            {
                                response.Success = false;
                                response.Message = "Impossibile effettuare il reso, documento non trovato";
                                response.FailureReason = FailureReasons.RtDocumentNotFound;
                                return "";
                            }
                        }
                    }

                    // Returning "" makes MidedexToCustom skip its own send and the document check.
                    CustomPacket = "";
                }
                else if (operation == "DOC")
                {
                    // DOC builds a 3301 line with operation 1, like COR.
                    CustomPacket = OperazioneFiscale_3301(GetMidedexRigaScontrino(comandoSplit), "1");
                }
                else if (operation == "END")
                {
                    // 3011 then 3013 are written directly, without the retry loop. A printer error
                    // in either reply fails the command, and 3013 is sent all the same.
                    String read = "";
                    _CeFCom.CEFWrite("3011");
                    _CeFCom.CEFRead("3011", out read);
                    CheckErrors(read, response);
                    read = "";
                    _CeFCom.CEFWrite("3013");
                    _CeFCom.CEFRead("3013", out read);
                    CheckErrors(read, response);
                    expectedDocument = null;
                }
            }
            else if (commandTarget == "EAN")
            {
                if (operation == "E13")
                {
                    CustomPacket = printEanOnFiscal(comandoSplit[3]);
                }
            }
            else if (commandTarget == "COD")
            {
                if (operation == "LOT")
                {
                    _skipForLottery = true;
                    CustomPacket = DocumentoConLotteria(comandoSplit[3]);
                }
            }
            else
            {
                // Any other fiscal target is printed as a 3012 text line, which requires a fourth
                // field.
                CustomPacket = TestoGenerico(comandoSplit[3], "3012", "1");
            }

            return CustomPacket;
        }

        /// <summary>
        /// Builds a 7101 packet: R, Z number, document number, six-digit date, step number,
        /// two-digit description length, then the description. The numbers are copied as given, so
        /// their widths come from the command text.
        /// </summary>
        private static string ResoRT(string[] comandoSplit, int opeNum)
        {
            string command = "7101";
            string indicatoreDocumento = "R";

            string zNum = comandoSplit[4];
            string docNum = comandoSplit[5];
            string[] dataSplit = comandoSplit[6].Split('-');
            // The date field is split on '-', keeping the first two parts and the last two
            // characters of the third, so "12-34-5678" gives "123478". The third part needs at
            // least four characters.
            string dataDocumento = dataSplit[0] + dataSplit[1] + dataSplit[2].Substring(2, 2);
            string descrizione = comandoSplit[7];
            string lunghezzaDescrizione2 = lunghezzaDescrizione(descrizione);

            StringBuilder stringBuilderResoRT = new StringBuilder();

            stringBuilderResoRT.Append(command).Append(indicatoreDocumento)
                .Append(zNum).Append(docNum).Append(dataDocumento).Append(opeNum.ToString())
                .Append(lunghezzaDescrizione2).Append(descrizione);
            Console.WriteLine(stringBuilderResoRT.ToString());
            return stringBuilderResoRT.ToString();
        }

        /// <summary>
        /// Same layout as ResoRT, but with indicator A and no description.
        /// </summary>
        private static string AnnulloDocumentoRT(string[] comandoSplit, int opeNum)
        {
            string command = "7101";
            string indicatoreDocumento = "A";

            string zNum = comandoSplit[4];
            string docNum = comandoSplit[5];
            string[] dataSplit = comandoSplit[6].Split('-');
            string dataDocumento = dataSplit[0] + dataSplit[1] + dataSplit[2].Substring(2, 2);

            StringBuilder stringBuilderAnnulloRT = new StringBuilder();

            stringBuilderAnnulloRT.Append(command).Append(indicatoreDocumento)
                .Append(zNum).Append(docNum).Append(dataDocumento).Append(opeNum.ToString());

            return stringBuilderAnnulloRT.ToString();
        }

        /// <summary>
        /// Builds 3019, a two-digit length, then the lottery code cut to 22 characters. A
        /// 16-character code gives "3019" + "16" + code.
        /// </summary>
        private static string DocumentoConLotteria(string codiceLotteria)
        {
            string commandCode = "3019";
            string substringCodiceLotteria = fixLenghtDescrizione(codiceLotteria, 22);
            string lunghezzaCodice = substringCodiceLotteria.Length.ToString("00");

            StringBuilder stringBuilderLotteria = new StringBuilder();
            stringBuilderLotteria.Append(commandCode).Append(lunghezzaCodice).Append(substringCodiceLotteria);

            return stringBuilderLotteria.ToString();
        }

        /// <summary>
        /// Builds 3023, the fixed fields 01, 2 and 4, a three-digit length, then the text cut to
        /// 248 characters.
        /// </summary>
        private static string printEanOnFiscal(string testo)
        {
            string command = "3023";
            string indicatoreVarchiPagina = "01";
            string indicatoreTipologiaCarattere = "2";
            string tipologiaStampa = "4";
            string testoSubstring = fixLenghtDescrizione(testo, 248);
            string lunghezzaTesto = testoSubstring.Length.ToString("000");

            StringBuilder stringBuilderEan = new StringBuilder();
            stringBuilderEan.Append(command).Append(indicatoreVarchiPagina).Append(indicatoreTipologiaCarattere)
                .Append(tipologiaStampa).Append(lunghezzaTesto).Append(testoSubstring);

            return stringBuilderEan.ToString();
        }
        /// <summary>
        /// Payment packet: 3007, two-digit tender, two-digit quantity, description length and text
        /// (empty by default, giving "00"), then the amount in 9 digits with 2 decimals. With a
        /// comma decimal separator, 12.50 on tender 1 gives "3007" "01" "00" "00" "000001250".
        /// </summary>
        private static string PagamentoPrefissato(MidedexPagamento pagamento, int quantity = 0, string testo = "")
        {
            string CODICE_OPERAZIONE = "3007";

            string TENDER = pagamento.Tender.ToString("00");
            string QUANTITA = quantity.ToString("00");

            string DESCRIZIONE = fixLenghtDescrizione(testo, 22);
            string LUNGHEZZA_DESCRIZIONE = lunghezzaDescrizione(DESCRIZIONE);

            string IMPORTO = formatDecimalToStringWithFill(pagamento.Importo, 9, 2);

            StringBuilder VoceStampaSenzaRT = new StringBuilder();
            VoceStampaSenzaRT.Append(CODICE_OPERAZIONE).Append(TENDER).Append(QUANTITA)
                .Append(LUNGHEZZA_DESCRIZIONE).Append(DESCRIZIONE).Append(IMPORTO);

            return VoceStampaSenzaRT.ToString();
        }

        /// <summary>
        /// Maps fields by count. Eight fields carry description, quantity, amount, department and
        /// VAT; seven omit the quantity, leaving Qt at 0. Any other count leaves every property at
        /// its default, with Descrizione null.
        /// </summary>
        private static MidedexRigaScontrino GetMidedexRigaScontrino(string[] comandoSplit)
        {
            int lenght = comandoSplit.Length;

            MidedexRigaScontrino midedexRigaScontrino = new MidedexRigaScontrino();
            if (lenght == 8)
            {
                midedexRigaScontrino.Descrizione = comandoSplit[3];
                // The quantity is parsed with the invariant culture, so its separator is '.'. The
                // amount is a whole number of cents divided by 100.
                midedexRigaScontrino.Qt = Decimal.Parse(comandoSplit[4], CultureInfo.InvariantCulture);
                midedexRigaScontrino.Importo = Decimal.Parse(comandoSplit[5]) / 100;
                midedexRigaScontrino.Dept = Int32.Parse(comandoSplit[6]);
                midedexRigaScontrino.Iva = Int32.Parse(comandoSplit[7]);
            }
            else if (lenght == 7)
            {
                midedexRigaScontrino.Descrizione = comandoSplit[3];
                midedexRigaScontrino.Importo = Decimal.Parse(comandoSplit[4]) / 100;
                midedexRigaScontrino.Dept = Int32.Parse(comandoSplit[5]);
                midedexRigaScontrino.Iva = Int32.Parse(comandoSplit[6]);
            }

            return midedexRigaScontrino;
        }

        /// <summary>
        /// Text packet: command, height, two-digit length, then the text cut to 32 characters. For
        /// example, "TOTALE" with 3002 at height 1 gives "3002106TOTALE".
        /// </summary>
        private static string TestoGenerico(string testo, string command, string altezza = "1")
        {
            string descrizioneSubString = fixLenghtDescrizione(testo, 32);
            string lunghezzaDescrizione2 = lunghezzaDescrizione(descrizioneSubString);

            StringBuilder stringBuilderTestoGenerico = new StringBuilder();

            stringBuilderTestoGenerico.Append(command).Append(altezza).Append(lunghezzaDescrizione2)
                .Append(descrizioneSubString);
            return stringBuilderTestoGenerico.ToString();
        }

        /// <summary>
        /// Sale packet: 3301, operation code, quantity in 9 digits with 3 decimals, three-digit
        /// department, description length and text of up to 44 characters, amount in 9 digits with
        /// 2 decimals, then "00". It also records the department in UltimoRepartoBattuto.
        /// </summary>
        private static string OperazioneFiscale_3301(MidedexRigaScontrino midedexRigaScontrino, string operation = "1")
        {
            string CODICE_OPERAZIONE = "3301";

            string QUANTITA = formatDecimalToStringWithFill(midedexRigaScontrino.Qt, 9, 3);
            string IMPORTO = formatDecimalToStringWithFill(midedexRigaScontrino.Importo, 9, 2);

            string REPARTO = midedexRigaScontrino.Dept.ToString("000");
            UltimoRepartoBattuto = REPARTO;
            string RIGA = fixLenghtDescrizione(midedexRigaScontrino.Descrizione, 44);
            string LUNGHEZZA_DESCRIZIONE = lunghezzaDescrizione(RIGA);

            string PLU = "00";

            StringBuilder VoceStampaSenzaRT = new StringBuilder();
            VoceStampaSenzaRT.Append(CODICE_OPERAZIONE).Append(operation).Append(QUANTITA)
                .Append(REPARTO).Append(LUNGHEZZA_DESCRIZIONE).Append(RIGA).Append(IMPORTO).Append(PLU);
            return VoceStampaSenzaRT.ToString();
        }

        /// <summary>
        /// Line discount packet: 3001, 3, "00", an empty description, then the amount. With a comma
        /// decimal separator, "150" becomes 1.50 and the packet is "3001300000000150". That is the
        /// same 16-character layout as the closing packets in EndCurrentTransaction.
        /// </summary>
        private static string ScontoSuRiga(string scontoStringa)
        {
            string CODICE_OPERAZIONE = "3001";

            string CODICE_RIGA = "3";

            decimal sconto = decimal.Parse(scontoStringa) / 100;
            string IMPORTO = formatDecimalToStringWithFill(sconto, 9, 2);

            string REPARTO = UltimoRepartoBattuto;

            string PLU = "00";
            string DESCRIZIONE = "";

            StringBuilder VoceStampaSenzaRT = new StringBuilder();
            VoceStampaSenzaRT.Append(CODICE_OPERAZIONE).Append(CODICE_RIGA).Append(PLU)
                .Append(DESCRIZIONE).Append(IMPORTO);
            return VoceStampaSenzaRT.ToString();
        }

        /// <summary>
        /// Builds a 3301 packet with operation 3 and a zero quantity, otherwise laid out like
        /// OperazioneFiscale_3301. It does not update UltimoRepartoBattuto.
        /// </summary>
        private static string ScontoInCassa(MidedexRigaScontrino midedexRigaScontrino)
        {
            string CODICE_OPERAZIONE = "3301";

            string FISCAL_OPERATION_TYPE = "3";
            string QUANTITA = formatDecimalToStringWithFill(0, 9, 3);
            string IMPORTO = formatDecimalToStringWithFill(midedexRigaScontrino.Importo, 9, 2);

            string REPARTO = midedexRigaScontrino.Dept.ToString("000");
            string RIGA = fixLenghtDescrizione(midedexRigaScontrino.Descrizione, 44);
            string LUNGHEZZA_DESCRIZIONE = lunghezzaDescrizione(RIGA);

            string PLU = "00";

            StringBuilder VoceStampaSenzaRT = new StringBuilder();
            VoceStampaSenzaRT.Append(CODICE_OPERAZIONE).Append(FISCAL_OPERATION_TYPE).Append(QUANTITA)
                .Append(REPARTO).Append(LUNGHEZZA_DESCRIZIONE).Append(RIGA).Append(IMPORTO).Append(PLU);

            return VoceStampaSenzaRT.ToString();
        }
        /// <summary>
        /// Builds 3010, B, the length, then the code. The code is not cut, so a length over 99
        /// takes three digits.
        /// </summary>
        private static string CodiceFiscale(string codiceFiscale)
        {
            string CODICE_OPERAZIONE = "3010";

            string INDICATORE_TIPO = "B";

            string LUNGHEZZA = lunghezzaDescrizione(codiceFiscale);

            StringBuilder VoceStampaSenzaRT = new StringBuilder();
            VoceStampaSenzaRT.Append(CODICE_OPERAZIONE).Append(INDICATORE_TIPO).Append(LUNGHEZZA).Append(codiceFiscale);
            return VoceStampaSenzaRT.ToString();
        }
        private static string AperturaCassetto()
        {
            return "70081";
        }
        private static string ChiusuraFiscale()
        {
            return "2002";
        }

        /// <summary>
        /// Writes a decimal as fixed digits without a separator. The text of value.ToString() is
        /// split on ','; the integer part is left-padded with zeros to stringLenght - rightFill,
        /// and the fraction is right-padded to rightFill. With a comma separator, (12.5, 9, 2)
        /// gives "0000012" + "50". Text without a ',' counts entirely as the integer part, with a
        /// fraction of zeros. Neither part is truncated.
        /// </summary>
        private static string formatDecimalToStringWithFill(decimal value, int stringLenght, int rightFill)
        {
            int integerLenght = stringLenght - rightFill;
            string[] sVal = value.ToString().Split(',');
            string integerPart = sVal[0].PadLeft(integerLenght, '0');
            string rightPart = sVal.Length > 1 ? sVal[1].PadRight(rightFill, '0') : new String('0', rightFill);

            return integerPart + rightPart;
        }

        /// <summary>
        /// Two-digit length; lengths over 99 keep all their digits.
        /// </summary>
        private static string lunghezzaDescrizione(string descrizione)
        {
            return descrizione.Length.ToString().PadLeft(2, '0');
        }
        /// <summary>
        /// Cuts text to maxLenght characters; shorter text is returned unchanged, not padded.
        /// </summary>
        private static string fixLenghtDescrizione(string descrizione, int maxLenght)
        {
            if (descrizione.Length > maxLenght)
            {
                return descrizione.Substring(0, maxLenght);
            }

            return descrizione;
        }

        /// <summary>
        /// Runs one CeFCom write or read, with up to four attempts. Results 201, 106, 203 and 105
        /// trigger a reconnect and another attempt, and any other result ends the loop as a
        /// success. The outcome overwrites response.Success, and after four failed attempts the
        /// response reports a disconnection.
        /// </summary>
        private static void CEFTransmission(MidedexResponse response, CEFOperation cEFOperation, out string read)
        {
            bool lastTransmissionIsOk = false;
            int counter = 0;

            do
            {
                int WriteResult = cEFOperation(response.ConvertedCommand, out read);

                if (WriteResult == 201 || WriteResult == 106 || WriteResult == 203 || WriteResult == 105)
                {
                    uLogger.WriteToLogger(LogEventLevel.Warning, string.Format("Errore in fase di {0}, errore: {1} ", cEFOperation.Method.Name, WriteResult));
                    CustomReconnect();
                }
                else
                {
                    lastTransmissionIsOk = true;
                }

                counter++;
            } while (lastTransmissionIsOk == false && counter < 4);

            response.Success = lastTransmissionIsOk;

            if (response.Success == false)
            {
                response.Message = "Stampante disconnessa e riconnessione automatica fallita";
                response.FailureReason = FailureReasons.Disconnection;
            }
        }

        /// <summary>
        /// Waits one second, reopens Ethernet with the saved settings and clears the
        /// EndCurrentTransaction guard.
        /// </summary>
        private static void CustomReconnect()
        {
            uLogger.WriteToLogger(LogEventLevel.Warning, "Richiesta  riconnessione");
            Thread.Sleep(1000);
            OpenEth(Settings.Default.Ip, Settings.Default.Porta);
            _alreadyEnding = false;
        }

        /// <summary>
        /// Adapts CEFWrite to the CEFOperation signature; a write returns no reply, so read is
        /// empty.
        /// </summary>
        private static int DecoratedCEFWrite(string command, out string read)
        {
            read = "";
            return _CeFCom.CEFWrite(command);
        }

        /// <summary>
        /// Writes the packet and, only if the write succeeded, reads the reply for the same command
        /// and checks it for ERR. The read's retry result overwrites Success before CheckErrors
        /// runs.
        /// </summary>
        private static void WriteAndRead(MidedexResponse response, out string read)
        {
            CEFTransmission(response, DecoratedCEFWrite, out read);

            if (response.Success)
            {
                CEFTransmission(response, _CeFCom.CEFRead, out read);
                CheckErrors(read, response);
            }
        }

        /// <summary>
        /// Returns the text from the last "ERR" up to, but not including, the final two characters.
        /// For example, "xyzERR01ab" gives "ERR01".
        /// </summary>
        private static string GetErrorCode(string CustomPacketInError)
        {
            int errorIndex = CustomPacketInError.LastIndexOf("ERR");
            int lengthError = CustomPacketInError.Length - errorIndex - 2;

            return CustomPacketInError.Substring(errorIndex, lengthError);
        }

        /// <summary>
        /// Sends the packet in response.ConvertedCommand and returns the reply text; the outcome is
        /// recorded in response.
        /// </summary>
        private static String Transmit(MidedexResponse response)
        {
            WriteAndRead(response, out String read);
            return read;
        }

        /// <summary>
        /// A reply counts as an error only when the response still succeeds, the reply is longer
        /// than six characters and characters 3 to 5 read "ERR".
        /// </summary>
        private static void CheckErrors(string returnedCustomPacket, MidedexResponse response)
        {
            if (response.Success == true && returnedCustomPacket.Length > 6 && returnedCustomPacket.Substring(3, 3) == "ERR")
            {
                CheckError(GetErrorCode(returnedCustomPacket), response);
            }
        }

        private static void CheckError(string errorCode, MidedexResponse response)
        {
            string errorMessage = "La stampante ha ritornato codice errore: " + errorCode;
            uLogger.WriteToLogger(LogEventLevel.Error, errorMessage);
            response.Message = errorMessage;
            response.Success = false;
        }

        /// <summary>
        /// Closes whatever document the printer has open, based on DocumentStatus. In ESPULSIONE
        /// nothing is sent. CHIUSURA_SCONTRINO and MESSAGI_DI_CORTESIA send only 3013. PAGAMENTI
        /// sends 3001D00000000000, 3011, 3013, and any other state sends 3001800000000000, 3011,
        /// 3013. Replies are not checked, and a failed status query sends nothing.
        /// </summary>
        private static void EndCurrentTransaction()
        {
            if (!_alreadyEnding) // Chiudi documento se documento aperto
            {
                _alreadyEnding = true;
                List<String> commandList = new List<string>();

                StatusScontrino? statusScontrino = DocumentStatus();

                if (statusScontrino != null)
                {
                    if(statusScontrino != StatusScontrino.ESPULSIONE)
                    {
                        commandList.Add("3013");

                        if (statusScontrino != StatusScontrino.CHIUSURA_SCONTRINO && statusScontrino != StatusScontrino.MESSAGI_DI_CORTESIA)
                        {
                            // Insert at index 0 puts each new packet ahead of the earlier ones,
                            // giving the final order 3001…, 3011, 3013.
                            commandList.Insert(0, "3011");
                            if(statusScontrino == StatusScontrino.PAGAMENTI)
                            {
                                commandList.Insert(0, "3001D00000000000");
                            }
                            else
                            {
                                commandList.Insert(0, "3001800000000000");
                            }
                        }
                    }

                    foreach (string command in commandList)
                    {
                        Transmit(new MidedexResponse { Success= true, ConvertedCommand= command });
                    }
                }

                _alreadyEnding = false;
            }
        }

        /// <summary>
        /// Sends 1012 and maps the character at index 7 of the reply to a receipt state. Any
        /// unlisted character gives SCONTRINO_NF, and a failed send gives null. The reply must have
        /// at least eight characters.
        /// </summary>
        private static StatusScontrino? DocumentStatus()
        {
            MidedexResponse statusCommand = new MidedexResponse { Success = true, ConvertedCommand = STATUS_SCONTRINO };

            WriteAndRead(statusCommand, out String read);

            if (statusCommand.Success)
            {
                Console.WriteLine(read);

                switch (read.Substring(7, 1))
                {
                    case "0":
                        return StatusScontrino.OFF;
                    case "1":
                        return StatusScontrino.TRANSAZIONI;
                    case "2":
                        return StatusScontrino.PAGAMENTI;
                    case "3":
                        return StatusScontrino.RESTO;
                    case "4":
                        return StatusScontrino.RIGHE_FISSE;
                    case "5":
                        return StatusScontrino.CHIUSURA_SCONTRINO;
                    case "6":
                        return StatusScontrino.MESSAGI_DI_CORTESIA;
                    case "7":
                        return StatusScontrino.ESPULSIONE;
                    default:
                        return StatusScontrino.SCONTRINO_NF;
                }
            }

            return null;
        }

        /// <summary>
        /// Sends 1021 and maps the two characters at indexes 7 and 8: 18 gives AnnulloRt, 19 gives
        /// ResoRt, 21 or 01 give Scontrino, and anything else gives Altro. A failed send, or a
        /// reply of eight characters or fewer, gives null.
        /// </summary>
        private static DocumentTypes? OpenedDocument()
        {
            MidedexResponse statusCommand = new MidedexResponse { ConvertedCommand = "1021" };
            WriteAndRead(statusCommand, out String read);

            if (statusCommand.Success && read.Length > 8)
            {
                switch (read.Substring(7, 2))
                {
                    case "18":
                        return DocumentTypes.AnnulloRt;
                    case "19":
                        return DocumentTypes.ResoRt;
                    case "21":
                    case "01":
                        return DocumentTypes.Scontrino;
                    default:
                        return DocumentTypes.Altro;
                }
            }

            return null;
        }
    }
}
