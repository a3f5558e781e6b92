using System;
using System.Net;
using System.Text;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.IO;
using System.Configuration;


namespace BriviTor
{
    public class LoadFile
    {
        /// <summary>
        /// Name of a boolean settings property that DoUpgrade reads and clears; if the settings
        /// class lacks it, the indexer throws SettingsPropertyNotFoundException.
        /// </summary>
        private const string UpgradeFlag = "UpgradeRequired";
        /// <summary>
        /// Returns true only when DownloadFile completed, since every exception is caught and
        /// discarded; URI must be non-null because StartsWith runs outside the try.
        /// </summary>
        public static bool GetFile(string URI, string DestinationPath, string login, string password)
        {
            bool res = false;
            using (WebClient Client = new WebClient())
            {
                if (URI.StartsWith("file:///"))
                {
                    Client.Credentials = CredentialCache.DefaultCredentials;
                }
                else
                {
                    Client.Credentials = new NetworkCredential(login, password);
                }
                try
                {
                    Client.DownloadFile(URI, DestinationPath);
                    res = true;
                }
                catch { }
            }
            return res;
        }
        public static string [] GetDump(string URI, string login, string password)
        {
            string [] res;
            using (WebClient Client = new WebClient())
            {
                if (URI.StartsWith("file:///"))
                {
                    Client.Credentials = CredentialCache.DefaultCredentials;
                }
                else
                {
                    Client.Credentials = new NetworkCredential(login, password);
                }
                try
                {

                    // Decoded as UTF-8, with CR removed before splitting; for example "a\r\nb\n"
                    // becomes {"a", "b", ""}, so a trailing newline leaves an empty last element.
                    res = Encoding.UTF8.GetString(Client.DownloadData(URI)).Replace("\r", "").Split('\n');
                }
                catch
                {
                    // On failure the result is an empty array, not null, so callers can iterate it
                    // directly.
                    res = new string [0];
                }
            }
            return res;
        }
        /// <summary>
        /// The password is appended only when a login is present, so a password without a login is
        /// dropped; ("c:\\x.log", "u", "") stores "c:\\x.log\nu".
        /// </summary>
        public static void Encode(string path, string login, string password, string photofolder)
        {
            string str = path;
            if (!String.IsNullOrEmpty(login))
            {
                str += "\n" + login;
                if (!String.IsNullOrEmpty(password))
                {
                    str += "\n" + password;
                }
            }
            // UTF-16 bytes; Decode must read them back with the same encoding.
            byte[] plain = System.Text.UnicodeEncoding.Unicode.GetBytes(str);
            try
            {
                Simple3Des tryDes = new Simple3Des("REPLACE_WITH_ENCRYPTION_KEY");
                Properties.Settings.Default.PathToLog = Convert.ToBase64String(tryDes.EncryptData(plain));
                Properties.Settings.Default.PhotoFolder = photofolder;
                // Save persists the values and Reload re-reads them; any exception here is
                // swallowed, so the caller cannot tell whether saving worked.
                Properties.Settings.Default.Save();
                Properties.Settings.Default.Reload();
            }
            catch
            {
            }
        }
        public static string [] Decode()
        {
            // Index 3 holds the photo folder, defaulting to "players"; indexes 0 to 2 (path,
            // login, password) stay empty unless decryption fills them.
            string [] res = new string [] { "", "", "", String.IsNullOrEmpty(Properties.Settings.Default.PhotoFolder) ? "players" : Properties.Settings.Default.PhotoFolder };
            if (String.IsNullOrEmpty(Properties.Settings.Default.PathToLog))
            {
                return res;
            }
            // This conversion sits outside the try, so a malformed base64 value throws to the
            // caller, while a decryption failure only leaves the defaults.
            byte[] cipher = Convert.FromBase64String(Properties.Settings.Default.PathToLog);
            try
            {
                Simple3Des tryDes = new Simple3Des("REPLACE_WITH_ENCRYPTION_KEY");
                // The split mirrors Encode's newline joins; fields beyond the third are ignored,
                // and a path containing a newline would shift the fields.
                string[] data = UnicodeEncoding.Unicode.GetString(tryDes.DecryptData(cipher)).Split('\n');
                if (data.Length > 0)
                {
                    res[0] = data[0];
                }
                if (data.Length > 1)
                {
                    res[1] = data[1];
                }
                if (data.Length > 2)
                {
                    res[2] = data[2];
                }
            }
            catch
            {
            }
            return res;
        }
        /// <summary>
        /// Example: Root "C:\\Data\\" trims to "C:\\Data", so "c:\\data\\logs\\a.log" gives
        /// "logs\\a.log", while "C:\\Database\\a" is returned unchanged because the character after
        /// the prefix is not a separator.
        /// </summary>
        public static string RelativePath(string Root, string PathToFile)
        {
            string Path1 = Root.TrimEnd(new char[]{ Path.DirectorySeparatorChar, ' ', '\t', '.'});
            // A bare drive root such as "C:\\" trims to "C:", fails the length check, and leaves
            // PathToFile unchanged.
            if (Path1.Length < 3 || Path1.Substring(1, 2) != ":\\" || PathToFile.Length <= Path1.Length || !PathToFile.StartsWith(Path1, StringComparison.CurrentCultureIgnoreCase) || Path.DirectorySeparatorChar != PathToFile[Path1.Length])
            {
                return PathToFile;
            }
            else
            {
                return PathToFile.Substring(Path1.Length + 1);
            }
        }
        public static void DoUpgrade(ApplicationSettingsBase settings)
        {
            //проверка настройки UpgradeFlag, 
            //и если она истина, переходит к миграции - но происходит это только один раз! для этого UpgradeFlag потом устанавливается на false.
            try
            {
                // The cast requires the stored setting to be a bool.
                if ((bool)settings[UpgradeFlag])
                {
                    //вызывается метод Upgrade класса настроек, который по умолчанию пытается перенести настройки с последней найденной версии
                    settings.Upgrade();
                    // The flag is cleared and saved, so later starts skip Upgrade until the flag
                    // becomes true again.
                    settings[UpgradeFlag] = false;
                    settings.Save();
                }
            }
            catch (SettingsPropertyNotFoundException x)
            {
                throw x;
            }
        }
        /// <summary>
        /// The key and IV both come from SHA-256 digests truncated to the provider's sizes, so
        /// equal key strings always produce equal ciphertext for equal input.
        /// </summary>
        sealed class Simple3Des
        {
            private TripleDESCryptoServiceProvider TripleDes = new TripleDESCryptoServiceProvider();

            public Simple3Des(string key)
            {
                // Initialize the crypto provider.
                this.TripleDes.Key = TruncateHash(key, this.TripleDes.KeySize / 8);
                // With 3DES sizes of 192 and 64 bits, the key takes the first 24 digest bytes and
                // the IV takes the first 8 bytes of the hash of the empty string, whatever the key
                // is.
                this.TripleDes.IV = TruncateHash("", this.TripleDes.BlockSize / 8);
            }

            /// <summary>
            /// Array.Resize keeps the first length bytes of the 32-byte digest; non-ASCII
            /// characters in key are encoded as '?' before hashing.
            /// </summary>
            private byte[] TruncateHash(string key, int length)
            {
                SHA256Managed Sha256 = new SHA256Managed();
                var plain = ASCIIEncoding.ASCII.GetBytes(key);
                // Hash the key.
                byte[] hash = Sha256.ComputeHash(plain);

                // Truncate the hash.
                Array.Resize(ref hash, length);
                return hash;
            }
            public byte[] EncryptData(byte[] plain)
            {
                MemoryStream memStream = new MemoryStream();
                CryptoStream encStream = new CryptoStream(memStream, TripleDes.CreateEncryptor(), CryptoStreamMode.Write);
                encStream.Write(plain, 0, plain.Length);
                // FlushFinalBlock writes the padded final block, so the output length is a
                // multiple of the 8-byte block size.
                encStream.FlushFinalBlock();
                return memStream.ToArray();
            }
            public byte[] DecryptData(byte[] encrypted)
            {
                MemoryStream memStream = new MemoryStream();
                CryptoStream encStream = new CryptoStream(memStream, TripleDes.CreateDecryptor(), CryptoStreamMode.Write);
                encStream.Write(encrypted, 0, encrypted.Length);
                // A wrong key or corrupted data fails here with a CryptographicException, which
                // Decode catches.
                encStream.FlushFinalBlock();
                return memStream.ToArray();
            }
        }
    }
}
