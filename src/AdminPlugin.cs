/*
 * Adds an admin-panel entry to the host application's Tools menu and an admin-guide entry under
 * its online manuals after each logon, and rebuilds both whenever the explorer resets its command
 * bars. OnLoad must run first: it stores the application object, reads the install path from HKLM
 * and subscribes to the logon and logoff events. The admin-panel command is registered only for
 * users in the administrator role, and the menu item is enabled only on the Pro tier when
 * Shell32.IsUserAnAdmin also returns true. Before logoff the panel item is removed, and two static
 * helpers convert a byte ID to Base64 text and back.
 */
using System;
using System.Text;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using System.DirectoryServices;
using Microsoft.Win32;
using System.IO;
using Act.Shared.Win32;

using Act.UI.Core;
using Act.UI;

namespace MibeNo
{
    public class AdminPlugin : IPlugin
    {
        /// <summary>
        /// Set in OnLoad and used by every handler, so logon events arriving before OnLoad would
        /// find it null.
        /// </summary>
        private ActApplication actApp;
        private const string AdminURN = "Brametor:Admin/Tools/AdminPanel";
        private const string AdminGuideURN = "Brametor:Admin/Help/AdminGuide";
        private const string toolsURN = "act-ui://com.act/application/menu/tools";
        private const string onlineManualsURN = "act-ui://com.act/application/menu/help/onlinemanuals";

        private const string iisRoot = "IIS://localhost/W3SVC/";
        private const string virtServer = "IIS://localhost/W3SVC";
        internal static string Pref_Show_Remove_Dlg = "ActForWeb/Plugin/ShowRemoveDlg";
        internal static string Pref_Is_User_Set = "ActForWeb/Plugin/IsUserSet";
        internal static string Pref_User_Domain = "ActForWeb/Plugin/UserDomain";
        internal static string Pref_User_Name = "ActForWeb/Plugin/UserName";
        internal static string Pref_Last_Tab = "ActForWeb/Plugin/LastTab";
        internal static string Pref_ValidPages = "ActForWeb/Plugin/ValidPages";
        internal static string Pref_ASPNET_User = "ActForWeb/Plugin/ASPNETUser";
        internal static string Pref_ErrorMessage = "ActForWeb/Plugin/ErrorMessage";
        private const string CONNECTED_MENUBAR = "Connected Menus";

        private string installPath;
        private ResourceManager resMan;
        public AdminPlugin()
        {
            // Menu captions, messages and the guide file name are all looked up here by key from
            // the "MibeNo.Strings" resources in this assembly.
            resMan = new System.Resources.ResourceManager("MibeNo.Strings", typeof(AdminPlugin).Module.Assembly);
        }

        public void OnLoad(ActApplication actApp)
        {
            this.actApp = actApp;
            RegistryKey regKey = Registry.LocalMachine;

            // Opened read-only; the path read here is later handed to AdminPanel and to the PDF
            // launcher.
            RegistryKey actKey = regKey.OpenSubKey("SOFTWARE\\" + "ACT" + "\\" + "Install", false);
            installPath = (string)actKey.GetValue("InstallPath");
            actKey.Close();
            actApp.AfterLogon += new EventHandler(actApp_AfterLogon);
            actApp.BeforeLogoff += new EventHandler(actApp_BeforeLogoff);
        }

        private void actApp_BeforeLogoff(object sender, EventArgs e)
        {
            // Only the panel item is removed at logoff; the guide item stays, and
            // CreateAdminGuideMenuItem skips re-adding it because GetBarControl then finds it.
            if (MenuItemExists(AdminURN))
            {
                RemoveMenuItem(AdminURN);
            }
        }
  

        public void OnUnLoad()
        {
        }

        private void actApp_AfterLogon(object sender, EventArgs e)
        {
            CreateMenuItem();
            CreateAdminGuideMenuItem();
            actApp.RegisterCommand(AdminGuideURN, new CommandHandler(AdminGuideMenuHandler), RegisterType.Replace);
            // For other roles no command is registered under AdminURN.
            if (actApp.ActFramework.CurrentUser.Role == actApp.ActFramework.Roles.Role_Administrator)
            {
                actApp.RegisterCommand(AdminURN, new CommandHandler(MenuHandler), RegisterType.Replace);
            }
            try
            {
                // Removing before adding keeps a single subscription across repeated logons; a
                // failing removal is ignored.
                actApp.Explorer.BarsReset -= new EventHandler(Explorer_BarsReset);
            }
            catch { }
            actApp.Explorer.BarsReset += new EventHandler(Explorer_BarsReset);

        }

        /// <summary>
        /// Entries are rebuilt after every bar reset, not only at logon.
        /// </summary>
        private void Explorer_BarsReset(object sender, EventArgs e)
        {
            CreateMenuItem();
            CreateAdminGuideMenuItem();
        }

        private bool MenuItemExists(string urn)
        {
            return (actApp.Explorer.CommandBarCollection[CONNECTED_MENUBAR].ControlCollection[urn] != null);
        }

        private void RemoveMenuItem(string urn)
        {
            try
            {
                // The command is revoked before the button is detached from the Tools submenu; any
                // exception in either step is swallowed.
                actApp.RevokeCommand(urn);
                CommandBarControl btn = actApp.Explorer.CommandBarCollection[CONNECTED_MENUBAR].ControlCollection[urn];
                actApp.Explorer.CommandBarCollection[CONNECTED_MENUBAR].ControlCollection[toolsURN].RemoveSubItem(btn);
            }
            catch { }
        }

        private void CreateMenuItem()
        {
            // Dropping an existing item first means each call builds the item afresh instead of
            // stacking a duplicate.
            if (MenuItemExists(AdminURN))
            {
                RemoveMenuItem(AdminURN);
            }
            // No click handler is attached; clicks reach MenuHandler through the command
            // registered under AdminURN.
            CommandBarButton adminToolMenuCommandBarItem = new CommandBarButton(resMan.GetString("MenuItem.Text"), "", (EventHandler)null, AdminURN, "");

            adminToolMenuCommandBarItem.HasSeparator = true;
            if (actApp.Explorer.CommandBarCollection.GetBarControl(AdminURN) == null)
            {
                // Inserted at position 7 of the Tools submenu.
                actApp.Explorer.CommandBarCollection[actApp.Explorer.CONNECTED_MENUBAR].ControlCollection[toolsURN].AddSubItem(adminToolMenuCommandBarItem, 7);
            }

            // Both the application role and the Windows check must pass.
            bool bIsAdmin = (actApp.ActFramework.CurrentUser.Role == actApp.ActFramework.Roles.Role_Administrator) && Shell32.IsUserAnAdmin();

                // Any tier other than Pro leaves the item disabled whatever the user's rights.
                if (actApp.ActFramework.LicenseManager.ProductTier == Act.Shared.Licensing.ProductTier.Pro)
                {
                    actApp.Explorer.SetActButtonItemEnabled(AdminURN, bIsAdmin);
                }
                else
                {
                    actApp.Explorer.SetActButtonItemEnabled(AdminURN, false);
                }

        }


        private void CreateAdminGuideMenuItem()
        {
            CommandBarButton adminGuideMenuCommandBarItem = new CommandBarButton(resMan.GetString("MenuItem.AdminGuide"), "", (EventHandler)null, AdminGuideURN, "");

            if (actApp.Explorer.CommandBarCollection.GetBarControl(AdminGuideURN) == null)
            {
               
                // Added to the first command bar, with no position given.
                actApp.Explorer.CommandBarCollection[0].ControlCollection[onlineManualsURN].AddSubItem(adminGuideMenuCommandBarItem);
            }
        }



        private void MenuHandler(string URN)
        {
            // Checked again at click time; a user without Windows admin rights gets an explanation
            // instead of the panel.
            if (!Shell32.IsUserAnAdmin())
            {
                ShowAdminInfoMessage();
                return;
            }

            // The dialog is modal and is disposed when ShowDialog returns.
            using (AdminPanel dlg = new AdminPanel(actApp, installPath))
            {
                dlg.ShowDialog();
            }
        }

        private void ShowAdminInfoMessage()
        {
            string message;
            string caption;

            message = resMan.GetString("AdminLevelRequired_Message");
            caption = resMan.GetString("AppName");
            // Major version 6 and above (Vista onward) adds extra help text to the message.
            if (System.Environment.OSVersion.Version.Major > 5)
            {
                message += "\n\n" +
                    resMan.GetString("AdminLevelRequired_VistaHelp");
            }

            MessageBox.Show(message, caption,
                MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        private void AdminGuideMenuHandler(string URN)
        {
            actApp.UIHelpManager.LaunchPDFFile(resMan.GetString("AdminGuide.Filename"), installPath);
        }

        // Utility Routines

        internal static string ConvertToNative(byte[] foreignID)
        {
            // Latin-1 turns each byte into the char of the same value, so every byte of the ID is
            // kept.
            char[] nativechars = Encoding.GetEncoding(28591).GetChars(foreignID);
            // Each Latin-1 char is written as a little-endian ushort, doubling the length: bytes
            // {0x41, 0xFF} become 41 00 FF 00, Base64 "QQD/AA==".
            System.IO.MemoryStream strmMemoryStream = new System.IO.MemoryStream(nativechars.Length * 2);
            System.IO.BinaryWriter binBinaryWriter = new System.IO.BinaryWriter(strmMemoryStream);

            for (int i = 0; i < nativechars.Length; i++)
            {
                binBinaryWriter.Write((ushort)nativechars[i]);
            }
            // The stream must be rewound before the written bytes can be read back.
            strmMemoryStream.Seek(0, SeekOrigin.Begin);
            byte[] NativeBytes = new byte[nativechars.Length * 2];
            strmMemoryStream.Read(NativeBytes, 0, nativechars.Length * 2);

            binBinaryWriter.Close();

            return Convert.ToBase64String(NativeBytes);
        }

        internal static string RestoreToForeign(string nativeID)
        {
            // Reverses ConvertToNative: "QQD/AA==" decodes to 41 00 FF 00.
            byte[] Base64Bytes = Convert.FromBase64CharArray(nativeID.ToCharArray(), 0, nativeID.ToCharArray().Length);
            // Two bytes per char; an odd trailing byte is dropped by the integer division.
            char[] charArray = new char[Base64Bytes.Length / 2];

            System.IO.MemoryStream strmMemoryStream = new System.IO.MemoryStream(Base64Bytes);
            System.IO.BinaryReader binBinaryReader = new System.IO.BinaryReader(strmMemoryStream);
            strmMemoryStream.Seek(0, SeekOrigin.Begin);

            for (int i = 0; i < charArray.Length; i++)
            {
                charArray[i] = (char)binBinaryReader.ReadInt16();
            }

            // The result is a string whose chars carry the original byte values, not a byte array.
            return new string(charArray);
        }




    }
    

}
