// Stand-in for 32feet.NET (InTheHand.Net.Personal): the Bluetooth radio and the devices in its range.
// Devices come from the env var BT_DEVICES, else from bt-devices.txt beside this DLL:
// entries "name|address|classOfDevice(hex)|port" separated by ';' or new lines. A device's serial
// port profile is the TCP port on 127.0.0.1 that its entry names.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace InTheHand.Net
{
    internal class RadioDevice
    {
        public string Name;
        public BluetoothAddress Address;
        public uint ClassOfDevice;
        public int Port;
    }

    internal static class Radio
    {
        private static readonly HashSet<BluetoothAddress> _paired = new HashSet<BluetoothAddress>();

        public static List<RadioDevice> DevicesInRange()
        {
            string setting = Environment.GetEnvironmentVariable("BT_DEVICES");
            string file = Path.Combine(Path.GetDirectoryName(typeof(Radio).Assembly.Location), "bt-devices.txt");
            if (setting == null && File.Exists(file))
            {
                setting = File.ReadAllText(file);
            }
            List<RadioDevice> devices = new List<RadioDevice>();
            foreach (string entry in (setting ?? "").Split(new[] { ';', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] f = entry.Trim().Split('|');
                if (f.Length == 4 && BluetoothAddress.TryParse(f[1], out BluetoothAddress address))
                {
                    devices.Add(new RadioDevice { Name = f[0], Address = address, ClassOfDevice = uint.Parse(f[2], NumberStyles.HexNumber), Port = int.Parse(f[3]) });
                }
            }
            return devices;
        }

        public static RadioDevice Find(BluetoothAddress address)
        {
            return DevicesInRange().FirstOrDefault(d => d.Address.Equals(address));
        }

        public static bool Pair(BluetoothAddress address)
        {
            if (Find(address) == null)
            {
                return false;
            }
            lock (_paired)
            {
                _paired.Add(address);
            }
            return true;
        }

        public static bool IsPaired(BluetoothAddress address)
        {
            lock (_paired)
            {
                return _paired.Contains(address);
            }
        }
    }
}
