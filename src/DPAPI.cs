using System.Security.Cryptography;
using System.Text;

namespace MibeNo {
    /// <summary>
    /// Protects data with the machine's key, as the web app reads the stored account.
    /// </summary>
    public class DPAPI {
        public static byte[] Encrypt(string text) {
            return ProtectedData.Protect(Encoding.Unicode.GetBytes(text), Encoding.Unicode.GetBytes(string.Empty), DataProtectionScope.LocalMachine);
        }

        /// <summary>
        /// ProtectedData keeps no description, so description is always empty.
        /// </summary>
        public static byte[] Decrypt(byte[] data, byte[] entropy, out string description) {
            description = string.Empty;
            return ProtectedData.Unprotect(data, entropy, DataProtectionScope.LocalMachine);
        }
    }
}
