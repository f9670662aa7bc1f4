// Stand-in for an ESC/POS network printer, run by hand: EscPosPrinter [port] [name] [maker].
// Commands on stdin: ready, paper, cover, offline, show, quit.
using System;
using System.Text;

namespace EscPosPrinter
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (PrinterDevice printer = new PrinterDevice(args.Length > 0 ? int.Parse(args[0]) : 9100, args.Length > 1 ? args[1] : "POS80", args.Length > 2 ? args[2] : "StandIn").Start())
            {
                Console.WriteLine("ESC/POS printer on 127.0.0.1:" + printer.Port);
                string line;
                while ((line = Console.ReadLine()) != null && line != "quit")
                {
                    if (line == "ready")
                    {
                        printer.PaperOut = printer.CoverOpen = printer.Offline = false;
                    }
                    printer.PaperOut |= line == "paper";
                    printer.CoverOpen |= line == "cover";
                    printer.Offline |= line == "offline";
                    if (line == "show")
                    {
                        Console.WriteLine(Encoding.ASCII.GetString(printer.Printed));
                    }
                }
            }
        }
    }
}
