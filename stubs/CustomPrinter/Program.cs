// Stand-in for the fiscal printer: dotnet run --project stubs/CustomPrinter -- 9100
using System;
using System.Threading;
using CustomPrinter;

int port = args.Length > 0 ? int.Parse(args[0]) : 9100;
using var printer = new PrinterListener(port, Console.WriteLine);
Console.WriteLine("Stampante in ascolto su 127.0.0.1:" + printer.Port);
Thread.Sleep(Timeout.Infinite);
