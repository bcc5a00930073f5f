/*
 * Drives HelperMidedex end to end against a PrinterListener on the loopback address. Each test
 * opens the Ethernet link, feeds Midedex command lines through MidedexToCustom and compares the
 * printer commands the listener received, in order, with the expected ones. The listener
 * acknowledges every command, and AnswerNext queues another reply for the next command with a
 * given code; that is how tests inject not-found answers and printer errors. HelperMidedex and
 * Settings are static and shared, so tests run one at a time and the constructor repoints Settings
 * at each new listener.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using CustomPrinter;
using RenvaNex;
using RenvaNex.Entity;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenvaNex.Tests;

/// <summary>
/// Runs HelperMidedex against the printer stand-in on 127.0.0.1, as MainWindow joins them: OpenEth,
/// then MidedexToCustom for each line of a command file.
/// </summary>
public class HelperMidedexTests : IDisposable
{
    /// <summary>
    /// Port 0 lets the system pick a free port, so each test instance gets its own listener, and
    /// Dispose stops it afterwards.
    /// </summary>
    readonly PrinterListener printer = new PrinterListener(0);

    static HelperMidedexTests() => uLogger.initLogger();

    public HelperMidedexTests()
    {
        // The program runs on Italian Windows and formats amounts with the decimal comma.
        CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("it-IT");
        // Reconnection after a lost link uses these saved values, so they must name this test's
        // listener.
        Settings.Default.Ip = "127.0.0.1";
        Settings.Default.Porta = printer.Port;
    }

    public void Dispose() => printer.Dispose();

    /// <summary>
    /// Asserting the open stops the test before any command if the link can't be made.
    /// </summary>
    void Open() => Assert.True(HelperMidedex.OpenEth("127.0.0.1", printer.Port));

    /// <summary>
    /// One MidedexToCustom call per line, in order, as the lines of a command file are sent.
    /// </summary>
    static MidedexResponse[] Send(params string[] lines) => lines.Select(HelperMidedex.MidedexToCustom).ToArray();

    /// <summary>
    /// The original command is the assertion message, so a failure names the line that failed.
    /// </summary>
    static void AllSucceeded(MidedexResponse[] responses) => Assert.All(responses, r => Assert.True(r.Success, r.OriginalCommand));

    static int FreePort()
    {
        // Binding to port 0 and releasing it at once gives a port where a connect is refused,
        // unless something else takes it meanwhile.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [Fact]
    public void FiscalReceiptReachesThePrinter()
    {
        Open();

        var responses = Send("F:SCO:OPN", "F:SCO:COR:PANE:1:250:1:22", "F:SCO:COR:LATTE:120:2:10", "F:SUB:ABB:150",
            "F:SCO:TXT:GRAZIE", "F:SUB:TOT", "F:SCO:TXT:ARRIVEDERCI", "F:SUB:PAG:0:1", "F:SUB:PAG:1250:1", "F:SCO:END");

        AllSucceeded(responses);
        // Ten input lines yield eight printer commands: neither F:SCO:OPN nor the zero payment
        // F:SUB:PAG:0:1 sends anything.
        Assert.Equal(new[]
        {
            "3301100000100000104PANE00000025000",
            "3301100000000000205LATTE00000012000",
            "3001300000000150",
            "3002106GRAZIE",
            "301121",
            "3012111ARRIVEDERCI",
            "3007010000000001250",
            "3013",
        }, printer.Received);
    }

    [Fact]
    public void OtherFiscalCommands()
    {
        Open();

        var responses = Send("F:SCO:OPN", "F:SCO:STO:SCONTO:100:1:22", "F:SCO:TXD:DOPPIA", "F:SCO:MONO:PANE:1:250:1:22",
            "F:SCO:FIS:RSSMRA80A01H501U", "F:SCO:REG", "F:CAS:CHS", "F:CAS:APE", "F:EAN:E13:8001234567890",
            "F:COD:LOT:ABCDEFGH", "F:XYZ:ABC:Testo");

        AllSucceeded(responses);
        // F:SCO:OPN sends nothing here either, and the unknown F:XYZ:ABC line still succeeds and
        // reaches the printer as a command.
        Assert.Equal(new[]
        {
            "3301300000000000106SCONTO00000010000",
            "3002406DOPPIA",
            "3301F00000100000104PANE00000025000",
            "3010B16RSSMRA80A01H501U",
            "4007",
            "2002",
            "70081",
            "302301240138001234567890",
            "301908ABCDEFGH",
            "3012105Testo",
        }, printer.Received);
    }

    [Fact]
    public void RtReturn()
    {
        Open();

        var responses = Send("F:ORT:OPN:RESO:0001:0002:12-05-2024:RESO MERCE", "F:ORT:DOC:PANE:1:250:1:22", "F:ORT:END");

        AllSucceeded(responses);
        // Opening a return sends two 7101 commands, and closing it sends two more, 3011 then 3013.
        Assert.Equal(new[]
        {
            "7101R00010002120524010RESO MERCE",
            "7101R00010002120524810RESO MERCE",
            "3301100000100000104PANE00000025000",
            "3011",
            "3013",
        }, printer.Received);

        // A printer error in the closing replies fails the line.
        printer.AnswerNext("3011", "301ERR07XY");
        // The queued reply goes to the 3011 sent by this close, so the close fails.
        Assert.False(HelperMidedex.MidedexToCustom("F:ORT:END").Success);
    }

    [Fact]
    public void RtVoid()
    {
        Open();

        AllSucceeded(Send("F:ORT:OPN:ANNU:0001:0002:12-05-2024"));
        // A reply too short to hold the not-found digit is not read as not found.
        printer.AnswerNext("7101", "7101");
        AllSucceeded(Send("F:ORT:OPN:ANNU:0001:0002:12-05-2024"));

        // Each void open sends two 7101 commands that differ only in the last character, and the
        // short reply to the first doesn't stop the second.
        Assert.Equal(new[] { "7101A000100021205240", "7101A000100021205241", "7101A000100021205240", "7101A000100021205241" },
            printer.Received);
    }

    [Fact]
    public void RtDocumentNotFoundOrPrinterErrorStopsBeforeTheNextStep()
    {
        Open();
        // The four replies go one to each open below, in order; after each, only one 7101 reaches
        // the printer, so the second command is skipped.
        printer.AnswerNext("7101", "71010002000");
        printer.AnswerNext("7101", "71012000000");
        printer.AnswerNext("7101", "710ERR05XY");
        printer.AnswerNext("7101", "710ERR05XY");

        var reso = HelperMidedex.MidedexToCustom("F:ORT:OPN:RESO:0001:0002:12-05-2024:RESO MERCE");
        var annullo = HelperMidedex.MidedexToCustom("F:ORT:OPN:ANNU:0001:0002:12-05-2024");
        var resoInErrore = HelperMidedex.MidedexToCustom("F:ORT:OPN:RESO:0001:0002:12-05-2024:RESO MERCE");
        var annulloInErrore = HelperMidedex.MidedexToCustom("F:ORT:OPN:ANNU:0001:0002:12-05-2024");

        Assert.False(reso.Success);
        Assert.Equal(FailureReasons.RtDocumentNotFound, reso.FailureReason);
        Assert.Equal("Impossibile effettuare il reso, documento non trovato", reso.Message);
        Assert.False(annullo.Success);
        Assert.Equal(FailureReasons.RtDocumentNotFound, annullo.FailureReason);
        Assert.Equal("Impossibile effettuare l'annullo, documento non trovato", annullo.Message);
        Assert.False(resoInErrore.Success);
        Assert.Equal("La stampante ha ritornato codice errore: ERR05", resoInErrore.Message);
        Assert.False(annulloInErrore.Success);
        Assert.Equal("La stampante ha ritornato codice errore: ERR05", annulloInErrore.Message);
        Assert.Equal(new[] { "7101R00010002120524010RESO MERCE", "7101A000100021205240",
            "7101R00010002120524010RESO MERCE", "7101A000100021205240" }, printer.Received);
    }

    [Fact]
    public void CustomerDisplaySendsBothLinesTogether()
    {
        Open();

        var responses = Send("D:DIS:OPN", "D:DIS:TX1:BENVENUTI NEL NOSTRO NEGOZIO", "D:DIS:TX2:CIAO", "D:DIS:END");

        AllSucceeded(responses);
        // "BENVENUTI NEL NOSTRO NEGOZIO" is cut to its first 20 characters and "CIAO" is padded to
        // 20, so the single command sent at D:DIS:END is 4 + 20 + 20 = 44 characters.
        Assert.Equal(new[] { "7007" + "BENVENUTI NEL NOSTRO" + "CIAO".PadRight(20) }, printer.Received);
    }

    [Fact]
    public void NonFiscalDocument()
    {
        Open();

        var responses = Send("N:SCO:OPN", "N:SCO:TXT:CORTESIA", "N:SCO:TXD:GRANDE", "N:EAN:E13:8001234567890", "N:SCO:CLS");

        AllSucceeded(responses);
        // The EAN line sends the same command as in a fiscal receipt.
        Assert.Equal(new[] { "400140", "4003108CORTESIA", "4003406GRANDE", "302301240138001234567890", "4004" }, printer.Received);
    }

    [Fact]
    public void PrinterErrorFailsTheLine()
    {
        Open();
        printer.AnswerNext("3301", "330ERR12XY");

        var response = HelperMidedex.MidedexToCustom("F:SCO:COR:PANE:1:250:1:22");

        Assert.False(response.Success);
        // The message quotes the five characters after the reply's first three: ERR12 from
        // 330ERR12XY.
        Assert.Equal("La stampante ha ritornato codice errore: ERR12", response.Message);
    }

    [Fact]
    public void LostPrinterReconnectsToTheSavedAddress()
    {
        int deadPort = FreePort();
        // The failed open leaves Settings naming the live listener.
        Assert.False(HelperMidedex.OpenEth("127.0.0.1", deadPort));

        // The send still succeeds because HelperMidedex reconnects to the address in Settings.
        var reconnected = HelperMidedex.MidedexToCustom("F:CAS:APE");

        Assert.True(reconnected.Success);
        Assert.Equal(new[] { "70081" }, printer.Received);

        // With Settings also naming the refused port, reconnection fails as well.
        Settings.Default.Porta = deadPort;
        Assert.False(HelperMidedex.OpenEth("127.0.0.1", deadPort));

        var lost = HelperMidedex.MidedexToCustom("F:CAS:APE");

        Assert.False(lost.Success);
        Assert.Equal(FailureReasons.Disconnection, lost.FailureReason);
        Assert.Equal("Stampante disconnessa e riconnessione automatica fallita", lost.Message);

        // With no link opened at all, the send throws inside HelperMidedex.
        typeof(HelperMidedex).GetField("_CeFCom", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        Assert.False(HelperMidedex.MidedexToCustom("F:CAS:APE").Success);
    }

    [Fact]
    public void SerialPortThatDoesNotExistIsNotConnected()
    {
        // A port name that doesn't exist makes the open fail, and OpenCOM reports it in its result
        // string rather than throwing.
        var result = HelperMidedex.OpenCOM(9600, 8, System.IO.Ports.StopBits.One, System.IO.Ports.Parity.None,
            "COM_RENVANEX_NONE", System.IO.Ports.Handshake.None, false, true);

        Assert.Equal("Seriale Connessa: False", result);
    }

    [Fact]
    public void LeggiFileReadsTheWholeCommandFile()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        string content = "F:SCO:OPN\r\nF:SCO:COR:PANE:1:250:1:22\r\nF:SCO:END\r\n";
        File.WriteAllText(Path.Combine(folder, "001FISC.txt"), content);

        string read = HelperMidedex.LeggiFile(new FileSystemEventArgs(WatcherChangeTypes.Created, folder, "001FISC.txt"));

        // The content comes back unchanged, line breaks included.
        Assert.Equal(content, read);
        Directory.Delete(folder, true);
    }
}
