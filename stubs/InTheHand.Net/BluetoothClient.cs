// Stand-in for 32feet.NET (InTheHand.Net.Personal): RFCOMM client and discovered devices. A
// connection to a device in range is a TCP connection to 127.0.0.1 on the device's port.
using InTheHand.Net.Bluetooth;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace InTheHand.Net.Sockets
{
    public class BluetoothDeviceInfo
    {
        public string DeviceName { get; }
        public BluetoothAddress DeviceAddress { get; }
        public ClassOfDevice ClassOfDevice { get; }
        public bool Authenticated => Radio.IsPaired(DeviceAddress);

        internal BluetoothDeviceInfo(RadioDevice device)
        {
            DeviceName = device.Name;
            DeviceAddress = device.Address;
            ClassOfDevice = new ClassOfDevice(device.ClassOfDevice);
        }
    }

    public class BluetoothClient : IDisposable
    {
        private TcpClient _tcp;
        private bool _closed;

        public bool Connected => _tcp != null && _tcp.Connected;

        public Socket Client => _tcp?.Client;

        /// <summary>
        /// Returns the configured devices at once, rereading them on each call; 32feet instead runs
        /// a Bluetooth inquiry that blocks for several seconds.
        /// </summary>
        public BluetoothDeviceInfo[] DiscoverDevices()
        {
            return Radio.DevicesInRange().Select(d => new BluetoothDeviceInfo(d)).ToArray();
        }

        public void Connect(BluetoothEndPoint remoteEP)
        {
            CheckNotClosed();
            RadioDevice device = Radio.Find(remoteEP.Address);
            if (device == null)
            {
                throw new SocketException((int)SocketError.HostUnreachable);
            }
            TcpClient tcp = new TcpClient();
            tcp.Connect(IPAddress.Loopback, device.Port);
            _tcp = tcp;
        }

        public IAsyncResult BeginConnect(BluetoothEndPoint remoteEP, AsyncCallback requestCallback, object state)
        {
            CheckNotClosed();
            Task task = Task.Factory.StartNew(s => Connect(remoteEP), state, TaskCreationOptions.LongRunning);
            if (requestCallback != null)
            {
                task.ContinueWith(t => requestCallback(t));
            }
            return task;
        }

        public void EndConnect(IAsyncResult asyncResult)
        {
            ((Task)asyncResult).GetAwaiter().GetResult();
        }

        public NetworkStream GetStream()
        {
            // Before a connection _tcp is null, so this throws NullReferenceException, where
            // 32feet throws InvalidOperationException.
            return _tcp.GetStream();
        }

        /// <summary>
        /// Closes the client for good: like the radio's socket, it cannot connect again.
        /// </summary>
        public void Close()
        {
            _closed = true;
            _tcp?.Close();
        }

        private void CheckNotClosed()
        {
            if (_closed)
            {
                throw new ObjectDisposedException(nameof(BluetoothClient));
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
