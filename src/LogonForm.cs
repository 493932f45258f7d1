using System.Windows.Forms;
using Act.Data;
using System.Runtime.InteropServices;
using System.Resources;
using Act.Util;
using Act.Shared.Util;
using Act.Forms;
using System.Security.Principal;
using Act.Shared;
using Act.Forms.Utils;

namespace MibeNo
{
    public enum LogonResult
    {
        Success,
        InvalidLogon,
        MissingDatabase,
        WrongVersion,
        NotAnAdmin,
        Unknown,
    }

    /// <summary>
    /// Unicode makes szCSDVersion marshal as 128 UTF-16 characters inline.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct OSVERSIONINFOEX
    {
        /// <summary>
        /// Windows requires this to hold the structure's marshalled size before the structure is
        /// passed to a native call.
        /// </summary>
        public int dwOSVersionInfoSize;
        public int dwMajorVersion;
        public int dwMinorVersion;
        public int dwBuildNumber;
        public int dwPlatformId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string szCSDVersion;
        public short wServicePackMajor;
        public short wServicePackMinor;
        public short wSuiteMask;
        public byte wProductType;
        public byte wReserved;
    }
}
