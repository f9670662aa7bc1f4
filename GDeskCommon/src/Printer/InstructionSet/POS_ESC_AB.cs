/*
 * Instruction set that keeps the base Wi-Fi status query but, after printing, blocks the calling
 * thread for two seconds before running it; everything else is inherited.
 */
using System.Net.Sockets;
using G.DeskCommon.Api;
using G.DeskCommon.Model;
using System.Threading;
using System.IO.Ports;

namespace G.DeskCommon.Printer.InstructionSet
{
    public class POS_ESC_AB : InstructionSetBase
    {
        public POS_ESC_AB(string instructionSetName) : base(instructionSetName)
        {

        }
        public override int CheckForWifi(NetworkStream ns)
        {
            return base.CheckForWifi(ns);
        }
        public override int CheckAfterPrintForWifi(NetworkStream ns)
        {
            Thread.Sleep(2000);
            return this.CheckForWifi(ns);
        }
    }
}
