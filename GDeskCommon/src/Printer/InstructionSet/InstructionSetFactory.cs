/*
 * Maps an instruction-set name to a new IInstructionSet implementation and passes the name to its
 * constructor.
 */
namespace G.DeskCommon.Printer.InstructionSet
{
    public class InstructionSetFactory
    {
        /// <summary>
        /// Compares the name by string equality against the InstructionSetType constants. Null or
        /// any name that matches none of them falls through to POS_ESC, so the method never returns
        /// null. Each call builds a new instance.
        /// </summary>
        public static IInstructionSet Create(string instructionSet)
        {
            if (instructionSet == InstructionSetType.LABEL_TSC_GP)
            {
                return new Label_TSC_GP(instructionSet);
            }
            else if (instructionSet == InstructionSetType.LABEL_TSC)
            {
                return new Label_TSC(instructionSet);
            }
            else if (instructionSet == InstructionSetType.LABEL_ZPL)
            {
                return new Label_ZPL(instructionSet);
            }
            else if (instructionSet == InstructionSetType.LABEL_PPLE)
            {
                return new Label_PPLE(instructionSet);
            }
            else if (instructionSet == InstructionSetType.POS_ESC_AB)
            {
                return new POS_ESC_AB(instructionSet);
            }
            else
            {
                return new POS_ESC(instructionSet);
            }
        }
    }
}
