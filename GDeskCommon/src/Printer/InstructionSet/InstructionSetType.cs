/*
 * Names the instruction sets as slash-separated string constants grouped by family prefix, pos/ or
 * label/. They are identifiers only and carry no behaviour.
 */
using System.Net.Sockets;
using G.DeskCommon.Api;
using G.DeskCommon.Model;
namespace G.DeskCommon.Printer.InstructionSet
{
    public static class InstructionSetType
    {
        public static readonly string POS_ESC = "pos/esc";
        public static readonly string POS_ESC_AB = "pos/esc/ab";
        public static readonly string LABEL_ZPL = "label/zpl";
        public static readonly string LABEL_EPL = "label/epl";
        public static readonly string LABEL_ZPL2 = "label/zpl2";
        public static readonly string LABEL_TSC = "label/tsc";
        public static readonly string LABEL_TSC_GP = "label/tsc/gp";
        public static readonly string LABEL_PPLE = "label/pple";
    }
}
