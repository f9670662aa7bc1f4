// Stand-in for an ESC/POS receipt printer on the network (also reached through the Bluetooth
// stand-in): answers DLE EOT 1/2 and GS I 1/66/67 from its state and keeps every other byte as
// printed output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace EscPosPrinter
{
    public class PrinterDevice : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly MemoryStream _printed = new MemoryStream();

        public string Name { get; }
        public string Maker { get; }
        public byte Model { get; set; } = 0x20;
        public volatile bool PaperOut;
        public volatile bool CoverOpen;
        public volatile bool Offline;

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public byte[] Printed
        {
            get { lock (_printed) return _printed.ToArray(); }
        }

        /// <summary>
        /// Port 0 takes a free port.
        /// </summary>
        public PrinterDevice(int port = 0, string name = "POS80", string maker = "StandIn")
        {
            Name = name;
            Maker = maker;
            // Bound to loopback only, so unlike a network receipt printer it can be reached from
            // this machine alone.
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public PrinterDevice Start()
        {
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
            return this;
        }

        public void Dispose()
        {
            _listener.Stop();
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            List<byte> pending = new List<byte>();
            try
            {
                using (client)
                using (NetworkStream ns = client.GetStream())
                {
                    byte[] buffer = new byte[4096];
                    int count;
                    while ((count = ns.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            Take(buffer[i], pending, ns);
                        }
                    }
                }
            }
            catch (IOException)
            {
            }
            Print(pending.ToArray());
        }

        /// <summary>
        /// Collects DLE EOT n and GS I n; bytes that turn out not to be one of them are printed.
        /// </summary>
        private void Take(byte b, List<byte> pending, Stream ns)
        {
            pending.Add(b);
            if (pending.Count == 1 && (b == 0x10 || b == 0x1D))
            {
                return;
            }
            if (pending.Count == 2)
            {
                if ((pending[0] == 0x10 && b == 0x04) || (pending[0] == 0x1D && b == 0x49))
                {
                    return;
                }
                Print(new[] { pending[0] });
                pending.Clear();
                Take(b, pending, ns);
                return;
            }
            // Only DLE EOT 1 and 2 and GS I 1, 66 and 67 get answers; others, such as DLE EOT 3
            // and 4, which real ESC/POS printers answer, are stored as printed bytes.
            byte[] reply = pending.Count == 3 ? Answer(pending[0], b) : null;
            if (reply != null)
            {
                ns.Write(reply, 0, reply.Length);
            }
            else
            {
                // Other commands, such as ESC @, are stored as output too, where a real printer
                // acts on them instead of printing them.
                Print(pending.ToArray());
            }
            pending.Clear();
        }

        /// <summary>
        /// Status bytes carry the fixed bits 1 and 4 (0x12). DLE EOT 1: bit 3 offline. DLE EOT 2:
        /// bit 2 cover open, bit 5 paper end.
        /// </summary>
        private byte[] Answer(byte command, byte n)
        {
            if (command == 0x10 && n == 1) return new[] { (byte)(0x12 | (Offline ? 0x08 : 0)) };
            if (command == 0x10 && n == 2) return new[] { (byte)(0x12 | (CoverOpen ? 0x04 : 0) | (PaperOut ? 0x20 : 0)) };
            if (command == 0x1D && n == 1) return new[] { Model };
            if (command == 0x1D && n == 66) return Text(Maker);
            if (command == 0x1D && n == 67) return Text(Name);
            return null;
        }

        private static byte[] Text(string value)
        {
            return Encoding.ASCII.GetBytes("_" + value + "\0");
        }

        private void Print(byte[] bytes)
        {
            lock (_printed)
            {
                _printed.Write(bytes, 0, bytes.Length);
            }
        }
    }
}
