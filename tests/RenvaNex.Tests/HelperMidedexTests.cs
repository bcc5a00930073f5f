using System;
using System.Globalization;
using CustomPrinter;
using RenvaNex;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenvaNex.Tests;

/// <summary>
/// Runs HelperMidedex against the printer stand-in on 127.0.0.1, as MainWindow joins them: OpenEth,
/// then MidedexToCustom for each line of a command file.
/// </summary>
public class HelperMidedexTests : IDisposable
{
    readonly PrinterListener printer = new PrinterListener(0);

    public HelperMidedexTests()
    {
        // The program runs on Italian Windows and formats amounts with the decimal comma.
        CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("it-IT");
        uLogger.initLogger();
        Settings.Default.Ip = "127.0.0.1";
        Settings.Default.Porta = printer.Port;
    }

    public void Dispose() => printer.Dispose();

    [Fact]
    public void SaleLineReachesThePrinter()
    {
        Assert.True(HelperMidedex.OpenEth("127.0.0.1", printer.Port));

        var response = HelperMidedex.MidedexToCustom("F:SCO:COR:PANE:1:250:1:22");

        Assert.True(response.Success);
        Assert.Equal(new[] { "3301100000100000104PANE00000025000" }, printer.Received);
    }
}
