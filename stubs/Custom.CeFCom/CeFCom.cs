// Stand-in for the printer maker's CeFCom library, which no registry serves. It keeps only the
// members that HelperMidedex calls and does the real transport: one text line a command and one
// text line an answer, over TCP or a serial port. Result codes: 0 done, 105 no port open or the
// open failed, 106 the write failed, 201 no answer in time, 203 the read failed or the link closed.
using System;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using System.Text;
using Custom.CeFCom.Enums;

namespace Custom.CeFCom;

public class CeFCom
{
    const int TimeoutMs = 3000;

    TcpClient _tcp;
    SerialPort _serial;
    Stream _stream;
    StreamReader _reader;

    public ProtocolTypeEnum CurrentProtocol { get; set; }
    public LogLevelEnum LogLevel { get; set; }
    public bool EthernetPortIsOpened => _tcp != null && _tcp.Connected;
    public bool SerialPortIsOpened => _serial != null && _serial.IsOpen;

    public int CEFOpenEth(string ip, int port)
    {
        var tcp = new TcpClient();
        try
        {
            if (tcp.ConnectAsync(ip, port).Wait(TimeoutMs))
            {
                _tcp = tcp;
                return Attach(tcp.GetStream());
            }
        }
        catch (Exception)
        {
            // Refused or unreachable: the port stays closed.
        }
        tcp.Dispose();
        return 105;
    }

    public int CEFOpen(int baudRate, int dataBits, StopBits stopBits, Parity parity, string portName, Handshake handshake, bool dtr, bool rts)
    {
        var serial = new SerialPort();
        try
        {
            serial.PortName = portName;
            serial.BaudRate = baudRate;
            serial.DataBits = dataBits;
            serial.StopBits = stopBits;
            serial.Parity = parity;
            serial.Handshake = handshake;
            serial.DtrEnable = dtr;
            serial.RtsEnable = rts;
            serial.Open();
        }
        catch (Exception)
        {
            serial.Dispose();
            return 105;
        }
        _serial = serial;
        return Attach(serial.BaseStream);
    }

    public int CEFWrite(string command)
    {
        if (_stream == null) return 105;
        try
        {
            _stream.Write(Encoding.Latin1.GetBytes(command + "\n"));
            _stream.Flush();
            return 0;
        }
        catch (Exception)
        {
            return 106;
        }
    }

    public int CEFRead(string command, out string read)
    {
        read = "";
        if (_reader == null) return 105;
        try
        {
            string line = _reader.ReadLine();
            if (line == null) return 203;
            read = line;
            return 0;
        }
        catch (Exception e) when (e is TimeoutException || e.InnerException is SocketException { SocketErrorCode: SocketError.TimedOut })
        {
            return 201;
        }
        catch (Exception)
        {
            return 203;
        }
    }

    public void CEFClose()
    {
        _reader?.Dispose();
        _tcp?.Dispose();
        _serial?.Dispose();
        _reader = null;
        _stream = null;
        _tcp = null;
        _serial = null;
    }

    int Attach(Stream stream)
    {
        stream.ReadTimeout = TimeoutMs;
        stream.WriteTimeout = TimeoutMs;
        _stream = stream;
        _reader = new StreamReader(stream, Encoding.Latin1);
        return 0;
    }
}
