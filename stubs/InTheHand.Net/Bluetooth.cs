// Stand-in for 32feet.NET (InTheHand.Net.Personal): service ids, pairing and the class of device.
using System;

namespace InTheHand.Net.Bluetooth
{
    public static class BluetoothService
    {
        public static readonly Guid SerialPort = new Guid("00001101-0000-1000-8000-00805F9B34FB");
    }

    public static class BluetoothSecurity
    {
        /// <summary>
        /// Pairs with a device in range; the stand-in devices accept any PIN.
        /// </summary>
        public static bool PairRequest(BluetoothAddress device, string pin)
        {
            return Radio.Pair(device);
        }
    }

    public enum DeviceClass
    {
        Imaging = 0x600,
        ImagingPrinter = 0x680,
        Uncategorized = 0x1F00
    }

    public class ClassOfDevice
    {
        public uint Value { get; }

        public ClassOfDevice(uint cod)
        {
            Value = cod;
        }

        /// <summary>
        /// Major class bits (8-12).
        /// </summary>
        public DeviceClass MajorDevice => (DeviceClass)(Value & 0x1F00);

        /// <summary>
        /// Major and minor class bits (2-12).
        /// </summary>
        public DeviceClass Device => (DeviceClass)(Value & 0x1FFC);
    }
}
