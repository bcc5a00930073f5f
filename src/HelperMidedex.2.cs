/*
 * Translates colon-separated text commands into command strings for a device reached through a
 * CeFCom connection, then writes them to it. A connection must first be opened with OpenEth or
 * OpenCOM, which store one static CeFCom that every later write uses. MidedexToCustom splits each
 * line, picks a converter by the first field, and writes any nonempty result after a short pause.
 * Some branches write their commands directly and return empty. The builders join fixed codes with
 * zero-padded numbers, two- or three-digit lengths and truncated text. The department of the last
 * sale line is kept in a static field so that a following row discount can reuse it.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;

namespace RenvaNex
{
    public static partial class HelperMidedex
    {
        /// <summary>
        /// Single connection shared by every write. Each OpenEth or OpenCOM call replaces it, and
        /// one of them must run before any command is converted.
        /// </summary>
        private static Custom.CeFCom.CeFCom _CeFCom;

        /// <summary>
        /// Expects colon-separated fields: field 0 picks the converter (F fiscal, D display,
        /// anything else generic, compared case-insensitively), field 1 the subject and field 2 the
        /// action. A line with fewer than three fields throws on indexing.
        /// </summary>
        public static void MidedexToCustom(string ComandoMidedex)
        {
            string comandoResult;
            string[] comandoSplit = ComandoMidedex.Split(':');
            string receiver = comandoSplit[0].ToUpper();
            string type = comandoSplit[2];

            if (receiver == "F")
            {
                comandoResult = ConvertiComandoFiscale(comandoSplit);
            }
            else if (receiver == "D")
            {
                comandoResult = ConvertiComandoDisplay(comandoSplit);
            }
            else
            {
                comandoResult = ConvertiComandoGenerico(comandoSplit);
            }

            // An empty result means nothing is sent, either because the action produces no output
            // or because the converter already wrote its own commands.
            if (comandoResult != "")
            {
                // A 20 ms pause comes before every write made here.
                System.Threading.Thread.Sleep(20);
                _CeFCom.CEFWrite(comandoResult);
            }
        }


        /// <summary>
        /// Builds a fresh connection, selects the Ethernet protocol and opens it. The returned text
        /// ends with the port's open flag.
        /// </summary>
        public static string OpenEth(string ip, int porta)
        {
            _CeFCom = new Custom.CeFCom.CeFCom();
            if (_CeFCom == null)
            {
                return "cef ancora null";
            }
            _CeFCom.CurrentProtocol = Custom.CeFCom.Enums.ProtocolTypeEnum.Ethernet;
            _CeFCom.CEFOpenEth(ip, porta);
            return "ethernet connessa:" + _CeFCom.EthernetPortIsOpened.ToString();
        }

        /// <summary>
        /// Same pattern as OpenEth for a serial port: a new connection, opened with the given line
        /// settings, and a text ending with the serial open flag.
        /// </summary>
        public static string OpenCOM(int baudRate,
            int dataBits,
            StopBits stopBits,
            Parity parity,
            string portName,
            Handshake handshake,
            bool dtr,
            bool rts)
        {
            _CeFCom = new Custom.CeFCom.CeFCom();
            _CeFCom.CEFOpen(baudRate, dataBits, stopBits, parity, portName, handshake, dtr, rts);

            return "Seriale Connessa: " + _CeFCom.SerialPortIsOpened.ToString(); ;
        }

        /// <summary>
        /// Handles non-fiscal receivers. Field 3, when used, holds the text or the barcode.
        /// </summary>
        private static string ConvertiComandoGenerico(string[] comandoSplit)
        {

            string comandoResult = "";
            string receiver = comandoSplit[1].ToUpper();
            string type = comandoSplit[2].ToUpper();
            if (receiver == "SCO")
            {
                if (type == "OPN")
                {
                    comandoResult = "400140";
                }
                else if (type == "TXT")
                {
                    // TXT and TXD share command 4003 and differ only in the height digit, 1 or 4.
                    comandoResult = TestoGenerico(comandoSplit[3], "4003", "1");
                }
                else if (type == "TXD")
                {
                    comandoResult = TestoGenerico(comandoSplit[3], "4003", "4");
                }
                else if (type == "CLS")
                {
                    // CLS writes directly and leaves the result empty, so MidedexToCustom sends
                    // nothing more.
                    _CeFCom.CEFWrite("4004"); 
                }

            }
            else if (receiver == "EAN" && type == "E13")
            {
                comandoResult = printEanOnFiscal(comandoSplit[3]);
            }
            return comandoResult;
        }


        /// <summary>
        /// Maps the Dept field of a SUB:PAG line to the two-digit tender code sent in command 3007.
        /// Keys 3 and 5 both give 03, and a key not listed makes the lookup throw.
        /// </summary>
        static Dictionary<int, string> TENDER = new Dictionary<int, string>()
        {
          {1,"01"},
          {2,"02"},
          {3,"03"},
          {4,"05"},
          {5,"03"},
          {6,"07"},
          {61,"51"},
          {9,"53"}
        };

        /// <summary>
        /// Results returned here are written by MidedexToCustom. The ORT branches instead write
        /// their commands themselves and return empty.
        /// </summary>
        private static string ConvertiComandoFiscale(string[] comandoSplit)
        {
            string comandoResult = "";
            string receiver = comandoSplit[1].ToUpper();
            string type = comandoSplit[2].ToUpper();
            if (receiver == "SCO")
            {
                // Opening a receipt only clears the remembered department and sends nothing.
                if (type == "OPN")
                {
                    //nuovo scontrino -> per resettare
                    UltimoRepartoBattuto = "";
                }
                else if (type == "COR")
                {
                    // Sale line: the fields are parsed by GetMidedexRigaScontrino and sent as
                    // operation 1 of command 3301, which also records the department for later row
                    // discounts.
                    comandoResult = OperazioneFiscale_3301(GetMidedexRigaScontrino(comandoSplit));
                }
                else if (type == "TXT")
                {
                    comandoResult = TestoGenerico(comandoSplit[3], "3002", "1");
                }
                else if (type == "TXD")
                {
                    comandoResult = TestoGenerico(comandoSplit[3], "3002", "4");
                }
                else if (type == "STO" || type == "SCO")
                {
                    comandoResult = ScontoInCassa(GetMidedexRigaScontrino(comandoSplit));
                }
                else if (type == "END")
                {
                    //comando speciale che fa emettere lo scontrino
                    System.Threading.Thread.Sleep(100);
                    // Sent after a 100 ms pause, on top of the 20 ms pause in MidedexToCustom.
                    comandoResult = "3013";
                }
                else if (type == "OMA")
                {
                    var rg = GetMidedexRigaScontrino(comandoSplit);
                }
                else if (type == "MONO")
                {
                    var rg = GetMidedexRigaScontrino(comandoSplit);
                }
            }
            else if (receiver == "SUB")
            {
                if (type == "PAG")
                {
                    // Field 3 is the amount in cents and field 4 the TENDER key. For example,
                    // F:SUB:PAG:1250:1 pays 12.50 with tender 01.
                    comandoResult = PagamentoPrefissato(new MidedexPagamento()
                    {
                        Importo = decimal.Parse(comandoSplit[3]) / 100,
                        Dept = int.Parse(comandoSplit[4])
                    }
                        );
                }
                else if (type == "ABB")
                {
                    // Field 3 is the discount in cents, applied to the department of the last sale
                    // line.
                    comandoResult = ScontoSuRiga(comandoSplit[3]);
                }
                else if (type == "TOT")
                {
                    System.Threading.Thread.Sleep(100);
                    comandoResult = "301121";
                }
            }
            else if (receiver == "CAS")
            {
                if (type == "CHS")
                {
                    comandoResult = ChiusuraFiscale();
                }
                else if (type == "APE")
                {
                    comandoResult = AperturaCassetto();
                }
            }
            else if (receiver == "ORT")
            {
                if (type == "OPN")
                {
                    if (comandoSplit[3] == "ANNU")
                    {
                        // Annulment builds two 7101 commands from the same fields, with operator
                        // digit 0 and then 1, and writes each at once. Clearing the result keeps
                        // MidedexToCustom from writing the last one again.
                        comandoResult = AnnulloDocumentoRT(comandoSplit, 0);
                        _CeFCom.CEFWrite(comandoResult);
                        comandoResult = AnnulloDocumentoRT(comandoSplit, 1);
                        _CeFCom.CEFWrite(comandoResult);
                        comandoResult = "";
                    }
                    else
                    {
                        // Any other value in field 3 is treated as a return, built once with
                        // operator digit 1.
                        comandoResult = ResoRT(comandoSplit, 1);
                       
                    }


                }
                else if (type == "DOC")
                {
                    // Document lines are written here without the 20 ms pause. The cleared result
                    // keeps them from being sent twice.
                    comandoResult = OperazioneFiscale_3301(GetMidedexRigaScontrino(comandoSplit));
                    _CeFCom.CEFWrite(comandoResult);
                    comandoResult = "";
                }
                else if (type == "END")
                {
                    //comando speciale che fa emettere lo scontrino
                    System.Threading.Thread.Sleep(100);
                    // 3011 and then 3013 are written in this order. The result stays empty, so
                    // MidedexToCustom sends nothing after them.
                    _CeFCom.CEFWrite("3011");
                    _CeFCom.CEFWrite("3013");
                }
            }
            else if (receiver == "EAN")
            {
                if (type == "E13")
                {
                    comandoResult = printEanOnFiscal(comandoSplit[3]);
                }
            }
            else if (receiver == "COD")
            {
                if (type == "LOT")
                {
                    comandoResult = DocumentoConLotteria(comandoSplit[3]);
                }
            }
            else
            {
                //fiscale generico
                comandoResult = TestoGenerico(comandoSplit[3], "3012");
            }
            return comandoResult;
        }

        /// <summary>
        /// Joins 7101, the type letter, fields 4 and 5 unpadded, a six-character stamp from field
        /// 6, and the operator digit.
        /// </summary>
        private static String ResoRT(string[] comandoSplit, int OpeNum)
        {
            string comando = "7101"; // id comando
            string tipo = "R"; // Se RESO= R
            string descrizione = comandoSplit[4];
            string totale = comandoSplit[5];

            // Field 6 must split on dashes into at least three parts, the third at least four
            // characters long. Parts 0 and 1 are kept whole, plus characters 2–3 of part 2, so
            // 11-22-3344 gives 112244.
            string dataOra = comandoSplit[6].Split('-')[0] + comandoSplit[6].Split('-')[1] +
                             comandoSplit[6].Split('-')[2]
                                 .Substring(2, 2);
            string operatore = OpeNum.ToString();


            StringBuilder sb = new StringBuilder();
            sb.Append(comando)
                .Append(tipo)
                .Append(descrizione)
                .Append(totale)
                .Append(dataOra)
                .Append(operatore);

            return sb.ToString();

        }

        /// <summary>
        /// Same layout as ResoRT; the only difference is the type letter A.
        /// </summary>
        private static String AnnulloDocumentoRT(string[] comandoSplit, int OpeNum)
        {
            string comando = "7101"; // id comando
            string tipo = "A"; // Se ANNU = A
            string descrizione = comandoSplit[4];
            string totale = comandoSplit[5];

            string dataOra = comandoSplit[6].Split('-')[0] + comandoSplit[6].Split('-')[1] +
                             comandoSplit[6].Split('-')[2]
                                 .Substring(2, 2);
            string operatore = OpeNum.ToString();

            StringBuilder sb = new StringBuilder();
            sb.Append(comando)
                .Append(tipo)
                .Append(descrizione)
                .Append(totale)
                .Append(dataOra)
                .Append(operatore);

            return sb.ToString();
        }

        /// <summary>
        /// The lottery code is cut to 248 characters and prefixed with its length in at least two
        /// digits. An 8-character code gives 301908 followed by the code.
        /// </summary>
        private static String DocumentoConLotteria(string codiceLotteria)
        {
            string comando = "3019";
            string codice = fixLenghtDescrizione(codiceLotteria, 248);
            string codiceLenght = codice.Length.ToString("00");

            StringBuilder sb = new StringBuilder();
            sb.Append(comando)
                .Append(codiceLenght)
                .Append(codice);

            return sb.ToString();
        }

        /// <summary>
        /// EAN print layout: 3023, type 01, the two fixed digits, a three-digit length, then the
        /// text cut to 248 characters. A 13-digit code gives 30230124013 followed by the digits.
        /// </summary>
        private static string printEanOnFiscal(string testo)
        {
            string comando = "3023";
            string tipo = "01";
            string venditore = "2"; //fisso
            string modello = "4"; //fisso 
            string textLenght_1 = fixLenghtDescrizione(testo, 248);
            string textLenght = textLenght_1.Length.ToString("000");

            StringBuilder sb = new StringBuilder();
            sb.Append(comando)
                .Append(tipo)
                .Append(venditore)
                .Append(modello)
                .Append(textLenght)
                .Append(textLenght_1);

            return sb.ToString();
        }

        /// <summary>
        /// Callers here pass only the payment, so the quantity becomes 00 and the empty text gives
        /// length 00. Where the culture writes 12,5, an amount of 12.50 with Dept 1 yields 3007,
        /// 01, 00, 00 and 000001250 joined together.
        /// </summary>
        private static string PagamentoPrefissato(
            MidedexPagamento pagamento, int quantity = 0, string testo = "")
        {
            string comando = "3007";
            string tipo = TENDER[pagamento.Dept];
            string qt = quantity.ToString("00");
            string descrizione = fixLenghtDescrizione(testo, 22);
            string size_descrizione = lunghezzaDescrizione(descrizione);
            string importo = formatDecimalToStringWithFill(pagamento.Importo, 9, 2);
            StringBuilder sb = new StringBuilder();
            sb.Append(comando)
                .Append(tipo)
                .Append(qt)
                .Append(size_descrizione)
                .Append(descrizione)
                .Append(importo);

            return sb.ToString();
        }

        /// <summary>
        /// The field count picks the layout. With 8 fields, the quantity is at 4, followed by
        /// amount, department and VAT. With 7 fields there is no quantity and Qt stays 0. Any other
        /// count returns an object with every property at its default, including a null
        /// Descrizione. Amounts arrive in cents and are divided by 100. The quantity is parsed with
        /// the invariant culture, the other numbers with the current one.
        /// </summary>
        private static MidedexRigaScontrino GetMidedexRigaScontrino(string[] comandoSplit)
        {
            int len = comandoSplit.Length;
            //[3]descrizione  [4]qt  [5]imp  [6]dept  [7]iva
            MidedexRigaScontrino midedexRigaScontrino = new MidedexRigaScontrino();
            if (len == 8)
            {
                midedexRigaScontrino.Descrizione = comandoSplit[3];
                midedexRigaScontrino.Descrizione = comandoSplit[3];
                midedexRigaScontrino.Qt = decimal.Parse(comandoSplit[4], System.Globalization.CultureInfo.InvariantCulture);
                midedexRigaScontrino.Importo = decimal.Parse(comandoSplit[5]) / 100;
                midedexRigaScontrino.Dept = int.Parse(comandoSplit[6]);
                midedexRigaScontrino.Iva = int.Parse(comandoSplit[7]);
            }//[3]descrizione  [4]imp  [5]dept  [6]iva -- senza il quantity
            else if (len == 7)
            {
                midedexRigaScontrino.Descrizione = comandoSplit[3];
                midedexRigaScontrino.Descrizione = comandoSplit[3];
                midedexRigaScontrino.Importo = decimal.Parse(comandoSplit[4]) / 100;
                midedexRigaScontrino.Dept = int.Parse(comandoSplit[5]);
                midedexRigaScontrino.Iva = int.Parse(comandoSplit[6]);
            }

            return midedexRigaScontrino;
        }



        /// <summary>
        /// Layout: command, height digit, two-digit length, then the text cut to 32 characters.
        /// CIAO with command 3002 and height 1 gives 3002104CIAO.
        /// </summary>
        private static string TestoGenerico(string testo, string command, string altezza = "1")
        {
            //max 32 caratteri
            string descrizione = fixLenghtDescrizione(testo, 32);
            string size_descrizione = lunghezzaDescrizione(descrizione);
            StringBuilder sb = new StringBuilder();
            sb.Append(command)
                .Append(altezza)
                .Append(size_descrizione)
                .Append(descrizione);

            return sb.ToString();
        }



        /// <summary>
        /// Sale line layout: 3301, operation 1, quantity as 9 digits with 3 decimals, department as
        /// 3 digits, two-digit length, description up to 44 characters, amount as 9 digits with 2
        /// decimals, then 00. Qt 2 becomes 000002000 and Dept 5 becomes 005.
        /// </summary>
        private static string OperazioneFiscale_3301(MidedexRigaScontrino midedexRigaScontrino)
        {
            //max 44 caratteri
            string comando = "3301";
            string operazione = "1";
            string qt = formatDecimalToStringWithFill(midedexRigaScontrino.Qt, 9, 3);
            string importo = formatDecimalToStringWithFill(midedexRigaScontrino.Importo, 9, 2);
            string dept = midedexRigaScontrino.Dept.ToString("000");
            // Stored so that a following SUB:ABB discount can name the same department.
            UltimoRepartoBattuto = dept; // --> per sconto a percentuale
            string descrizione = fixLenghtDescrizione(midedexRigaScontrino.Descrizione, 44);
            string size_descrizione = lunghezzaDescrizione(descrizione);
            string reparto = "00";
            StringBuilder sb = new StringBuilder();
            sb.Append(comando)
                .Append(operazione)
                .Append(qt)
                .Append(dept)
                .Append(size_descrizione)
                .Append(descrizione)
                .Append(importo)
                .Append(reparto);
            return sb.ToString();
        }




        /// <summary>
        /// Row discount: operation 3 with zero quantity, no description, and the department of the
        /// last sale line. If no sale line has been built since the last receipt opening, that
        /// department is empty and the command is three characters shorter.
        /// </summary>
        private static string ScontoSuRiga(string scontoStringa)
        {
            string comando = "3301";
            string operazione = "3";  //  3 è lo sconto di riga
            string qt = "000000000";// fill zero
            string importo = formatDecimalToStringWithFill(decimal.Parse(scontoStringa) / 100, 9, 2);
            string dept = UltimoRepartoBattuto; // --> per sconto a percentuale
            string descrizione = "";
            string size_descrizione = "00";
            string reparto = "00";
            StringBuilder sb = new StringBuilder();
            sb.Append(comando)
                .Append(operazione)
                .Append(qt)
                .Append(dept)
                .Append(size_descrizione)
                .Append(descrizione)
                .Append(importo)
                .Append(reparto);
            return sb.ToString();
        }


        /// <summary>
        /// Same layout as OperazioneFiscale_3301, but with operation 3, a zero quantity, and the
        /// department taken from the parsed line. Unlike a sale, it leaves the remembered
        /// department unchanged.
        /// </summary>
        private static string ScontoInCassa(MidedexRigaScontrino midedexRigaScontrino)
        {
            //max 44 caratteri
            string comando = "3301";
            string operazione = "3";
            string qt = "000000000";// fill zero
            string importo = formatDecimalToStringWithFill(midedexRigaScontrino.Importo, 9, 2);
            string dept = midedexRigaScontrino.Dept.ToString("000");
            string descrizione = fixLenghtDescrizione(midedexRigaScontrino.Descrizione, 44);
            string size_descrizione = lunghezzaDescrizione(descrizione);
            string reparto = "00";
            StringBuilder sb = new StringBuilder();
            sb.Append(comando)
                .Append(operazione)
                .Append(qt)
                .Append(dept)
                .Append(size_descrizione)
                .Append(descrizione)
                .Append(importo)
                .Append(reparto);
            return sb.ToString();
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
        /// Splits the current-culture text of the value at a comma. The integer part is left-padded
        /// with zeros to stringLenght minus rightFill, and the fraction is right-padded with zeros
        /// to rightFill, with no separator. Text with no comma gets an all-zero fraction. So 12.5
        /// gives 000001250 where the culture writes 12,5, and parts already longer are kept whole.
        /// </summary>
        private static string formatDecimalToStringWithFill(decimal value, int stringLenght, int rightFill)
        {
            int leftLenght = stringLenght - rightFill;
            string[] numberSplit = value.ToString().Split(',');
            string left = numberSplit[0].PadLeft(leftLenght, '0');
            string right = numberSplit.Length > 1 ? numberSplit[1].PadRight(rightFill, '0') : new string('0', rightFill);

            return left + right;
        }


        /// <summary>
        /// Gives the length in at least two digits: 5 gives 05 and 44 gives 44.
        /// </summary>
        private static string lunghezzaDescrizione(string descrizione)
        {
            return descrizione.Length.ToString().PadLeft(2, '0');
        }

        /// <summary>
        /// Text longer than maxLenght is cut to its first maxLenght characters; shorter text is
        /// returned as is, and null throws.
        /// </summary>
        private static string fixLenghtDescrizione(string descrizione, int maxLenght)
        {
            if (descrizione.Length <= maxLenght)
            {
                return descrizione;
            }
            else
            {
                return descrizione.Substring(0, maxLenght);
            }
        }

        /// <summary>
        /// Department of the last sale line as three digits. OperazioneFiscale_3301 sets it,
        /// F:SCO:OPN clears it, and ScontoSuRiga reads it.
        /// </summary>
        private static string UltimoRepartoBattuto = "";

    }



    /// <summary>
    /// One parsed receipt line. Importo is in currency units, after the cents field is divided by
    /// 100.
    /// </summary>
    public class MidedexRigaScontrino
    {
        public string Descrizione { get; set; }
        public decimal Qt { get; set; }
        public decimal Importo { get; set; }
        public int Dept { get; set; }
        public int Iva { get; set; }

    }

    /// <summary>
    /// Payment parsed from a SUB:PAG line. Dept must be a key of TENDER.
    /// </summary>
    public class MidedexPagamento
    {
        public decimal Importo { get; set; }
        public int Dept { get; set; }
    }

}
