using System;
using System.Text;
using Microsoft.Win32;

namespace MibeNo {
    public class RegistryEncryption {
        public RegistryEncryption() {
        }

        public static bool GetImpersonatingUserAndPassword(out string domain, out string userName, out string password) {
            bool success = false;

            // Initialize return values
            domain = string.Empty;
            userName = string.Empty;
            password = string.Empty;

            try {
                // The key is opened read-only, and a missing key leaves success false with all
                // three outputs empty.
                using (RegistryKey regKeyImpersonatingUser = Registry.LocalMachine.OpenSubKey("SOFTWARE\\AspNetProcess\\ASPNET_SETREG")) {
                    if (regKeyImpersonatingUser != null) {
                        byte[] userNameData = (byte[]) regKeyImpersonatingUser.GetValue("userName");
                        if ((userNameData != null) && (userNameData.Length > 0)) {
                            string localMachineName;
                            // Decrypt user name
                            userName = Encoding.Unicode.GetString(DPAPI.Decrypt(userNameData, Encoding.Unicode.GetBytes(string.Empty), out localMachineName));
                            if (userName.Length > 0) {
                                // Extract the name of the domain from the encrypted user name
                                int indexSeperator = userName.LastIndexOf('\\');
                                // Only a user value containing a backslash succeeds, and the split
                                // uses the last one: "A\B\svc" gives domain "A\B" and user "svc",
                                // while "svc" alone returns false without reading the password.
                                if (indexSeperator > -1) {
                                    domain = userName.Substring(0, indexSeperator);
                                    userName = userName.Substring(indexSeperator + 1);

                                    // Get encrypted password
                                    byte[] passwordData = (byte[]) regKeyImpersonatingUser.GetValue("password");
                                    // A missing or empty password value returns false even though
                                    // domain and userName have already been filled in.
                                    if ((passwordData != null) && (passwordData.Length > 0)) {
                                        // Decrypt password
                                        password = Encoding.Unicode.GetString(DPAPI.Decrypt(passwordData, Encoding.Unicode.GetBytes(string.Empty), out localMachineName));

                                        // Values of domain, userName and password are valid
                                        success = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception) {
            }

            return success;
        }

        public static bool SetImpersonatingUserAndPassword(string domain, string userName, string password) {
            bool success = false;

            try {
                // The key is opened writable or created if absent, and any failure there is caught
                // and returns false.
                using (RegistryKey regKeyImpersonatingUser = Registry.LocalMachine.OpenSubKey("SOFTWARE\\AspNetProcess\\ASPNET_SETREG", true) ?? Registry.LocalMachine.CreateSubKey("SOFTWARE\\AspNetProcess\\ASPNET_SETREG")) {
                    if (regKeyImpersonatingUser != null) {
                        // Because the getter splits at the last backslash, a backslash inside
                        // userName would shift text from the user into the domain on read-back.
                        string userNameWithDomain = domain + "\\" + userName;
                        byte[] userNameData = DPAPI.Encrypt(userNameWithDomain);
                        regKeyImpersonatingUser.SetValue("userName", userNameData);
                        byte[] passwordData = DPAPI.Encrypt(password);
                        regKeyImpersonatingUser.SetValue("password", passwordData);
                        success = true;
                    }
                }
            }
            catch (Exception) {
            }

            return success;
        }

    }
}
