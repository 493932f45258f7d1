/*
 * Reports whether Windows identifies itself as a workstation edition by filling an OSVERSIONINFOEX
 * through GetVersionEx and comparing its product type.
 */
using System.Runtime.InteropServices;

namespace MibeNo 
{
    class OSHelper 
    {
        private const byte PROD_TYPE_WORKSTATION = 0x01;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);

        internal static bool IsOSWorkstation() 
        {
            var osVersionInfo = GetOSVersionInfoEx();
            return osVersionInfo.wProductType == PROD_TYPE_WORKSTATION;
        }

        static OSVERSIONINFOEX GetOSVersionInfoEx() 
        {
            OSVERSIONINFOEX osVersionInfoEx = new OSVERSIONINFOEX();
            // GetVersionEx reads dwOSVersionInfoSize to tell which structure layout it was passed,
            // so the size must be set before the call.
            osVersionInfoEx.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
            GetVersionEx(ref osVersionInfoEx);
            return osVersionInfoEx;
        }
    }
}
