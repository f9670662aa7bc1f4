/*
 * Win32 Input Method Manager imports for attaching or detaching IME input contexts on window
 * handles.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
namespace CommonUtils
{
    public static class Imm32
    {
        [Flags]
        public enum ImmAssociateContextExFlags : uint
        {
            IACE_CHILDREN = 0x0001,
            IACE_DEFAULT = 0x0010,
            IACE_IGNORENOCONTEXT = 0x0020
        }

        [DllImport("Imm32.dll")]
        public static extern bool ImmAssociateContextEx(IntPtr hWnd, IntPtr hIMC, ImmAssociateContextExFlags dwFlags);

        /// <summary>
        /// Returns the window's previous context; passing IntPtr.Zero as hIMC turns input-method
        /// entry off.
        /// </summary>
        [DllImport("Imm32.dll")]
        public static extern IntPtr ImmAssociateContext(IntPtr hWnd, IntPtr hIMC);
    }
}
