// Stand-in for 32feet.NET (InTheHand.Net.Personal): Bluetooth device addresses and end points.
using System;
using System.Globalization;

namespace InTheHand.Net
{
    public sealed class BluetoothAddress
    {
        private readonly ulong _value;

        /// <summary>
        /// Private in this stub, so TryParse is the only way to make an address; 32feet's
        /// BluetoothAddress also has public constructors taking a long or bytes.
        /// </summary>
        private BluetoothAddress(ulong value)
        {
            _value = value;
        }

        /// <summary>
        /// Twelve hex digits, optionally grouped by ':' or '-' ("00:11:22:AA:BB:CC").
        /// </summary>
        public static bool TryParse(string s, out BluetoothAddress result)
        {
            result = null;
            string hex = s?.Trim().Replace(":", "").Replace("-", "");
            if (hex == null || hex.Length != 12 || !ulong.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out ulong value))
            {
                return false;
            }
            result = new BluetoothAddress(value);
            return true;
        }

        public override string ToString()
        {
            return _value.ToString("X12");
        }

        public override bool Equals(object obj)
        {
            return obj is BluetoothAddress other && other._value == _value;
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }
    }

    public class BluetoothEndPoint
    {
        public BluetoothAddress Address { get; }
        public Guid Service { get; }

        public BluetoothEndPoint(BluetoothAddress address, Guid service)
        {
            Address = address;
            Service = service;
        }
    }
}
