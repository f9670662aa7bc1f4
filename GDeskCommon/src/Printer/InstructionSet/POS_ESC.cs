/*
 * Instruction set that inherits every discovery and status method from InstructionSetBase except
 * FindDevicesInfoForUSB, whose empty override, like the base, leaves both ref strings as passed.
 */
using System;

using System.Net.Sockets;
using G.DeskCommon.Api;
using G.DeskCommon.Model;
using System.IO.Ports;
namespace G.DeskCommon.Printer.InstructionSet
{
    public class POS_ESC : InstructionSetBase
    {
        public POS_ESC(string instructionSetName)
            : base(instructionSetName)
        {

        }

        private static readonly byte[] cmdProductName = { 0x1D, 0x49, 0x43 };
        private static readonly byte[] cmdManufacturer = { 0x1D, 0x49, 0x42 };
        public override void FindDevicesInfoForUSB(IntPtr handle, ref string productName, ref string manufacturer)
        {
        }
    }
}
