/*
 * Finds the local IIS web sites and, for a chosen site, the virtual directories that point under
 * the install path, running each search on a thread-pool thread through delegate BeginInvoke.
 * FindServers and FindDirectories return at once. ListServers and ListVirtualDirs walk the IIS
 * metabase through ADSI and call the AdminPanel callbacks directly on the worker thread, while
 * progress and error messages go through the panel's Invoke and BeginInvoke. The lvs and lvd
 * fields hold the running delegates so AsyncCallback can end each call.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Configuration.Install;
using System.IO;
using Microsoft.Win32;
using System.Resources;
using System.Reflection;
using System.DirectoryServices;
using MibeNo.localhost;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;

namespace MibeNo
{
    public class WebSiteFinder
    {
        #region Declarations
        /// <summary>
        /// ADSI path of the local IIS web service; ListServers walks its children, and
        /// ListVirtualDirs builds the same prefix inline.
        /// </summary>
        internal const string VIRT_SERVER = "IIS://localhost/W3SVC";
        /// <summary>
        /// Architecture codes found in SYSTEM_INFO.wProcessorArchitecture; Is64Bit treats only
        /// AMD64 and IA64 as 64-bit.
        /// </summary>
        internal const ushort PROCESSOR_ARCHITECTURE_INTEL = 0;
        internal const ushort PROCESSOR_ARCHITECTURE_IA64 = 6;
        internal const ushort PROCESSOR_ARCHITECTURE_AMD64 = 9;
        internal const ushort PROCESSOR_ARCHITECTURE_UNKNOWN = 0xffff;

        [DllImport("kernel32.dll")]
        internal static extern void GetNativeSystemInfo(ref SYSTEM_INFO lpSystemInfo);

        /// <summary>
        /// Fields follow the native layout in order, and the IntPtr and UIntPtr members change size
        /// with the process bitness, so reordering the fields breaks the native call.
        /// </summary>
        internal struct SYSTEM_INFO
        {
            public ushort wProcessorArchitecture;
            public ushort wReserved;
            public uint dwPageSize;
            public IntPtr lpMinimumApplicationAddress;
            public IntPtr lpMaximumApplicationAddress;
            public UIntPtr dwActiveProcessorMask;
            public uint dwNumberOfProcessors;
            public uint dwProcessorType;
            public uint dwAllocationGranularity;
            public ushort wProcessorLevel;
            public ushort wProcessorRevision;
        };

        AdminPanel panel;
        private string installPath;

        #endregion

        #region delegate methods

        private delegate void ErrorMessage(string text);
        private delegate void ListVirtualDirectories(String server, AdminPanel.ProgressBarCallBack progBar, AdminPanel.LoadVirtualDirectories loadFunc);
        private delegate void ListVirtualServers(AdminPanel.LoadVirtualServers loadFunc);

        /// <summary>
        /// Kept so AsyncCallback can tell which call finished; a second FindDirectories or
        /// FindServers before the first completes replaces the field, and the earlier completion
        /// then matches neither field.
        /// </summary>
        ListVirtualDirectories lvd;
        ListVirtualServers lvs;

        #endregion

        #region Public methods

        public WebSiteFinder(string path, AdminPanel adminPanel)
        {
            installPath = path;
            panel = adminPanel;
        }

        /// <summary>
        /// Calls to this method are removed from builds that lack the DEBUG symbol.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void SetDebugPath()
        {
            installPath = @"C:\svnroot\ACTForWeb\Brametor\ACT";
        }

        public void FindServers(AdminPanel.LoadVirtualServers loadFunction)
        {
            lvs = new ListVirtualServers(ListServers);
            AsyncCallback callback = new AsyncCallback(AsyncCallback);
            lvs.BeginInvoke(loadFunction, callback, null);
        }

        public void FindDirectories(string server, AdminPanel.ProgressBarCallBack progBar, AdminPanel.LoadVirtualDirectories loadFunction)
        {
            lvd = new ListVirtualDirectories(ListVirtualDirs);
            AsyncCallback callback = new AsyncCallback(this.AsyncCallback);
            lvd.BeginInvoke(server, progBar, loadFunction, callback, null);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Keeps children whose schema class is IIsWebServer in any letter case, skips the Info and
        /// Filters entries, and pairs each site's ServerComment with its name.
        /// </summary>
        private void ListServers(AdminPanel.LoadVirtualServers loadFunction)
        {
            ArrayList array = new ArrayList();
            DirectoryEntry rootServer = new DirectoryEntry(VIRT_SERVER);
            foreach (DirectoryEntry virtServer in rootServer.Children)
            {
                if (virtServer.SchemaClassName.ToLower().Equals("iiswebserver") && virtServer.Name != "Info" && virtServer.Name != "Filters")
                {
                    // Index 0 throws when ServerComment has no value; nothing here catches it, so
                    // EndInvoke rethrows it inside AsyncCallback.
                    array.Add(new ServerListItem(virtServer.Properties["ServerComment"][0].ToString(), virtServer.Name));
                }
            }
            // Called on the worker thread, even with an empty array.
            loadFunction((ServerListItem[])array.ToArray(typeof(ServerListItem)));
        }

        private void ListVirtualDirs(String server, AdminPanel.ProgressBarCallBack progBar, AdminPanel.LoadVirtualDirectories loadFunction)
        {
            // Ends up holding the physical path of the last matching directory whose Path could be
            // read, or stays empty.
            string wwwroot = "";
            // The outer catch swallows every failure, so if one happens before loadFunction runs,
            // the panel receives no list at all.
            try
            {
                //Get Web sites and Virtual Directories
                ArrayList array = new ArrayList();
                string dirRootPath = "IIS://localhost/W3SVC/" + server + "/Root";

                DirectoryEntry root = new DirectoryEntry(dirRootPath);
                // Invoke waits for the UI thread, so the walk pauses on each progress call: 0
                // before the loop, then 1 for every child.
                panel.Invoke(progBar, 0);
                Boolean returnValue = true;
                String version = "";
                String directoryName = "";
                foreach (DirectoryEntry child in root.Children)
                {
                    panel.Invoke(progBar, 1);

                    if (child.SchemaClassName == "IIsWebVirtualDir" && IsBrametorDir(child))
                    {
                        // Each matching directory is checked until one fails. After that,
                        // returnValue stays false, and version and directoryName keep the failing
                        // directory's values for the message.
                        if(returnValue)
                        {
                            returnValue = VerifyFrameworkVersion(child, ref version);
                            directoryName = child.Name;
                        }
                        array.Add(child.Name);
                        try
                        {
                            wwwroot = child.Properties["Path"][0].ToString();
                        }
                        catch (Exception)
                        { }
                    }
                }
                loadFunction(wwwroot, (string[])array.ToArray(typeof(string)));

                if (!returnValue)
                {
                    ResourceManager rm = new ResourceManager("MibeNo.Strings", this.GetType().Module.Assembly);
                    string errortext = "";
                    // IIS 7 and later get a different message text; both receive the directory
                    // name as {0} and the version as {1}.
                    if (GetIISMajorVersion() >= 7)
                        errortext = String.Format(rm.GetString("WrongFrameworkVersion2"), directoryName, version);
                    else
                        errortext = String.Format(rm.GetString("WrongFrameworkVersion"), directoryName, version);
                    // BeginInvoke queues the message without waiting for the user to close it.
                    panel.BeginInvoke(new ErrorMessage(panel.ShowInvalidVerionMessage), errortext);
                }
                
            }
            catch (Exception)
            {
                //no virtual directories
            }
        }

        /// <summary>
        /// EndInvoke completes the delegate call and rethrows any exception raised on the worker
        /// thread. Only the delegate that began the call may end it.
        /// </summary>
        private void AsyncCallback(IAsyncResult result)
        {
            // Delegate BeginInvoke returns an AsyncResult, so the cast holds, and the stored
            // delegates are compared by reference.
            if (((AsyncResult)result).AsyncDelegate == (object)lvd)
                lvd.EndInvoke(result);
            if (((AsyncResult)result).AsyncDelegate == (object)lvs)
                lvs.EndInvoke(result);
        }

        /// <summary>
        /// True when the directory's Path starts with installPath, ignoring case, and its name is
        /// none of the three excluded services. A match also stores that path in the static
        /// AdminPanel.WebSitePath. Entries without a Path throw and count as false.
        /// </summary>
        private bool IsBrametorDir(System.DirectoryServices.DirectoryEntry de)
        {
            bool val = false;
            try
            {
                if (de.Properties["Path"][0].ToString().ToLower().StartsWith(installPath.ToLower()) && de.Name != "AFWValidationSrvc" && de.Name != "APFWOutlookSrvc" && de.Name != "APFWMailMergeSrvc")
                {
                    val = true;
                    AdminPanel.WebSitePath = de.Properties["Path"][0].ToString();
                }
            }
            catch (Exception)
            {
                //It's not a website, just a virtual dir
            }
            return val;
        }

        /// <summary>
        /// Scans ScriptMaps for the framework folder, using Framework64 on a 64-bit OS, and cuts
        /// eight characters. For \Framework\v4.0.30319\aspnet_isapi.dll, offset 11 skips
        /// framework\v and gives 4.0.3031. Returns true at the first version starting with 4.
        /// Otherwise, version keeps the last value cut, or its input value if no entry matched.
        /// </summary>
        private bool VerifyFrameworkVersion(System.DirectoryServices.DirectoryEntry de, ref string version)
        {
            System.DirectoryServices.PropertyValueCollection maps = de.Properties["ScriptMaps"];

            String runtime = System.Reflection.Assembly.GetExecutingAssembly().ImageRuntimeVersion;

            AdminPanel.log.AddLog("Checking ScriptMaps...");
            AdminPanel.log.StartEntry("ScriptMaps");

            bool breakout = false;
            string wow = "";

            foreach (string map in maps)
            {
                wow = "";
                if (Is64Bit())
                    wow = "64";
                if (map.ToLower().Contains("framework" + wow))
                {
                    version = map.Substring(map.ToLower().IndexOf("framework" + wow + "\\") + 11 + wow.Length, 8);
                    if (version.StartsWith("4"))
                    {
                        breakout = true;
                        break;
                    }
                    
                }
            }

            AdminPanel.log.EndEntry();
            return breakout;
        }

        /// <summary>
        /// Starts from the OS major version and replaces it with the MajorVersion value under the
        /// INetStp key when that value exists as a DWORD, which the registry API returns as int.
        /// </summary>
        private int GetIISMajorVersion()
        {
            int cur = System.Environment.OSVersion.Version.Major;

            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\INetStp");
            if (regKey != null)
            {
                try
                {
                    Object val = regKey.GetValue("MajorVersion");
                    if (val != null && val is int)
                    {
                        cur = (int)val;
                    }
                }
                catch (Exception)
                {
                }
                regKey.Close();
            }


            return cur;
        }



        #endregion

        #region Global Methods

        /// <summary>
        /// Any other architecture code, including the unknown value, counts as 32-bit.
        /// </summary>
        public static bool Is64Bit()
        {
            SYSTEM_INFO sysInfo = new SYSTEM_INFO();
            GetNativeSystemInfo(ref sysInfo);
            // GetNativeSystemInfo reports the native architecture even inside a 32-bit process.
            if (sysInfo.wProcessorArchitecture == PROCESSOR_ARCHITECTURE_AMD64 || sysInfo.wProcessorArchitecture == PROCESSOR_ARCHITECTURE_IA64)
                return true;
            return false;
        }

        #endregion

    }
}
