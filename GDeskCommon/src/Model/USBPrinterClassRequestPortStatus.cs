/*
 * Decodes a one-byte port status into three flags taken from bits 3, 4 and 5, counting from the
 * least significant bit; for example, 0x18 sets NoError and Selected and leaves PaperEmpty false.
 */
namespace G.DeskCommon.Model
{
    public class USBPrinterClassRequestPortStatus
    {
        public bool NoError { get; set; }
        public bool Selected { get; set; }
        public bool PaperEmpty { get; set; }

        public USBPrinterClassRequestPortStatus(byte status)
        {
            System.Collections.BitArray b = new System.Collections.BitArray(new byte[] { status });
            NoError = b.Get(3);
            Selected = b.Get(4);
            PaperEmpty = b.Get(5);
        }
    }
}
