/*
 * Internal printer states numbered from one; zero matches no member.
 */
namespace G.DeskCommon
{
    internal enum PrinterStatus
    {
        Other = 1,
        Unknown = 2,
        Idle = 3,
        Printing = 4,
        WarmingUp = 5,
        StoppedPrinting = 6,
        Offline = 7
    }
}
