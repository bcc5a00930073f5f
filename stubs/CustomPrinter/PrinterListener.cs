// Stand-in for the Custom fiscal printer on the network (the device itself is not rebuilt). It
// listens on 127.0.0.1, keeps each command line it receives and answers each with the command's
// first four characters (its code) and "0000000", an acknowledgement; AnswerNext hands another
// answer for the next command with a given code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace CustomPrinter;

public class PrinterListener : IDisposable
{
    readonly TcpListener _listener;
    readonly Action<string> _onLine;
    readonly List<string> _received = new();
    readonly Dictionary<string, Queue<string>> _answers = new();

    public PrinterListener(int port, Action<string> onLine = null)
    {
        _onLine = onLine;
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        Task.Run(AcceptLoop);
    }

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public List<string> Received
    {
        get { lock (_received) return new List<string>(_received); }
    }

    public void AnswerNext(string code, string answer)
    {
        lock (_received)
        {
            if (!_answers.TryGetValue(code, out var queue)) _answers[code] = queue = new Queue<string>();
            queue.Enqueue(answer);
        }
    }

    void AcceptLoop()
    {
        try
        {
            while (true)
            {
                var client = _listener.AcceptTcpClient();
                Task.Run(() => Serve(client));
            }
        }
        catch (Exception)
        {
            // The listener was stopped.
        }
    }

    void Serve(TcpClient client)
    {
        using (client)
        {
            var stream = client.GetStream();
            var reader = new StreamReader(stream, Encoding.Latin1);
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string code = line.Substring(0, Math.Min(4, line.Length));
                    string answer = code + "0000000";
                    lock (_received)
                    {
                        _received.Add(line);
                        if (_answers.TryGetValue(code, out var queue) && queue.Count > 0) answer = queue.Dequeue();
                    }
                    _onLine?.Invoke(line);
                    stream.Write(Encoding.Latin1.GetBytes(answer + "\n"));
                }
            }
            catch (IOException)
            {
                // The client closed the link.
            }
        }
    }

    public void Dispose() => _listener.Stop();
}
