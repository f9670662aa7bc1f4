/*
 * Windows release names numbered from one, so a zero default matches no member.
 */
using Microsoft.Win32;
using System.Management;
using System.Net.NetworkInformation;

namespace G.DeskCommon
{
    public enum OSName
    {
        Windows_XP = 1,
        Windows_Vista = 2,
        Windows_7 = 3,
        Windows_8 = 4,
        Windows_10 = 5
    }
}
