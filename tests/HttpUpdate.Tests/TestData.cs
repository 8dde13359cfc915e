/*
 * Prepares the settings and files the update tests run against. The static constructor points the
 * toolkit's environment settings at a temporary folder for this process and clears the tests'
 * registry root once, and Reset gives each test an empty folder tree and a new numbered registry
 * key. LayUpdate and LayManualUpdate then write the encrypted local configuration, server
 * notification and patch description plus the patch zip, with the same AES key and IV the toolkit
 * decrypts with. Condition builds a rule object from an XML fragment.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using HttpUpdate.ManualUpdate.RuleManager;
using Microsoft.Win32;

namespace HttpUpdate.Tests
{
    /// <summary>
    /// The settings the toolkit stand-in reads, and the data the tests lay in a temporary folder.
    /// </summary>
    internal static class TestData
    {
        /// <summary>
        /// The process id in the folder name keeps two test processes running at once in separate
        /// folders.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "httpupdate-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id);
        public static readonly string Data = Path.Combine(Root, "data");
        /// <summary>
        /// The trailing slash lets file names be appended directly, as in Server + "P1.xml".
        /// </summary>
        public static readonly string Server = Path.Combine(Root, "server") + "/";
        public static readonly string Manual = Data + "/Sony Corporation/VAIO Care";
        public static readonly string LocalGuide = Manual + "/LocalSite/VAIO User Guide/US";

        private const string RegistryRoot = @"Software\PELVOVAN Care Tests";
        /// <summary>
        /// Only Reset assigns this, so Reset must run before SetRegistry or GetRegistry.
        /// </summary>
        private static string registryKey;
        /// <summary>
        /// Appended to the registry root, so the first Reset uses Tests\1 and the second Tests\2,
        /// and no test reads values an earlier test wrote.
        /// </summary>
        private static int resets;

        static TestData()
        {
            Environment.SetEnvironmentVariable("PELVOVAN_DATA", Data);
            Environment.SetEnvironmentVariable("PELVOVAN_CASE_DATA", Path.Combine(Root, "case"));
            Environment.SetEnvironmentVariable("PELVOVAN_REGION", "US");
            Environment.SetEnvironmentVariable("PELVOVAN_MODEL", "PVC15A");
            Environment.SetEnvironmentVariable("PELVOVAN_MANUAL_FILE", LocalGuide + "/html/index.html");
            // Removes keys left by earlier runs; passing false means a missing key is not an
            // error.
            Registry.CurrentUser.DeleteSubKeyTree(RegistryRoot, false);
        }

        /// <summary>
        /// Empties the data, server and case folders, takes a new registry key, and goes back online on AC power.
        /// </summary>
        public static void Reset()
        {
            if (Directory.Exists(Root))
            {
                // The recursive delete also removes the data folder, which Reset does not
                // recreate; the writing helpers create it on demand.
                Directory.Delete(Root, true);
            }

            Directory.CreateDirectory(Server);
            Directory.CreateDirectory(Path.Combine(Root, "case"));
            // Pre-increment, so the first key ends in \1.
            registryKey = RegistryRoot + @"\" + ++resets;
            // The toolkit's RegistryKey reads this variable, so the plug-in and these helpers
            // share the same key.
            Environment.SetEnvironmentVariable("PELVOVAN_REGISTRY_KEY", registryKey);
            // Setting null deletes the variable, so IsInternetAvailable returns true and
            // IsPowerStateDC returns false.
            Environment.SetEnvironmentVariable("PELVOVAN_OFFLINE", null);
            Environment.SetEnvironmentVariable("PELVOVAN_BATTERY", null);
        }

        public static void SetRegistry(string name, string value)
        {
            Registry.SetValue(@"HKEY_CURRENT_USER\" + registryKey, name, value);
        }

        public static string GetRegistry(string name)
        {
            // The as cast gives null when the value is missing or is not a string.
            return Registry.GetValue(@"HKEY_CURRENT_USER\" + registryKey, name, null) as string;
        }

        /// <summary>
        /// Lays the local configuration in the folder, pointing at the server folder, and there the notification,
        /// one patch file with these conditions and its zip Patch.zip holding the entries (name, text, name, text...).
        /// </summary>
        public static void LayUpdate(string folder, string conditions, params string[] zipEntries)
        {
            // The url is a folder path, and DecryptFile reads any source not starting with http
            // from disk, so the server folder serves as the update server.
            WriteEncrypted(folder + "/UpdateServerConfiguration.xml", "<Configuration><Base><SonyRegion code='US' url='" + Server + "'/></Base></Configuration>");
            WriteEncrypted(Server + "PELVOVANCareMetro.xml", "<vaionotification><XMLBaseURL>" + Server + "</XMLBaseURL><PatchIDList><Item id='P1' lastupdate='1'/></PatchIDList></vaionotification>");
            WriteEncrypted(Server + "P1.xml", "<vaiodetailinfo><Attribute><DownloadURL>" + Server + "Patch.zip</DownloadURL><FileSize>2048</FileSize></Attribute>" + conditions + "</vaiodetailinfo>");
            using (var zip = ZipFile.Open(Server + "Patch.zip", ZipArchiveMode.Create))
            {
                // Entries are read in pairs, name then text; an odd count makes zipEntries[i + 1]
                // throw IndexOutOfRangeException.
                for (var i = 0; i < zipEntries.Length; i += 2)
                {
                    using (var writer = new StreamWriter(zip.CreateEntry(zipEntries[i]).Open()))
                    {
                        writer.Write(zipEntries[i + 1]);
                    }
                }
            }
        }

        /// <summary>
        /// The preinstalled guide at vr260101, and an update to the given version whose judge rule wants vr261214.
        /// </summary>
        public static void LayManualUpdate(string zipVersion)
        {
            Write(LocalGuide + "/version.txt", "vr260101");
            Write(LocalGuide + "/html/index.html", "old page");
            SetRegistry("DeployManualContents", "1");
            LayUpdate(Manual, "<ApplyCondition><Group><Rule kind='14' param1='PVC15*'/><Rule kind='13' param1='6.2'/></Group></ApplyCondition>"
                + "<ApplyJudgeCondition><Group><Rule kind='11' param1='Documentation\\VAIO User Guide\\US\\version.txt' param2='vr261214'/></Group></ApplyJudgeCondition>",
                "VAIO User Guide/US/version.txt", zipVersion, "VAIO User Guide/US/html/index.html", "new page");
        }

        public static void Write(string path, string text)
        {
            // Creates missing parent folders, so writing into the freshly emptied tree succeeds.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        /// <summary>
        /// Encrypts the text the way the update server's files are: AES-256-CBC under the stand-in's key and IV.
        /// </summary>
        public static void WriteEncrypted(string path, string text)
        {
            // Aes.Create defaults to CBC with PKCS7 padding, the same as DecryptFile's decryptor;
            // a 20-byte text is padded to 32 bytes.
            using (var aes = Aes.Create())
            using (var encryptor = aes.CreateEncryptor(Hex("042f92bbfbaaf152000561f7e9f1dd20947f9b1ac6079d0537273549ed8db4a1"), Hex("71441c28a1f20442d6be5c6f5c2313ec")))
            {
                var plain = Encoding.UTF8.GetBytes(text);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        public static ApplyCondition Condition(string groups)
        {
            var document = new XmlDocument();
            // The wrapper lets callers pass only the Group elements.
            document.LoadXml("<ApplyCondition>" + groups + "</ApplyCondition>");
            return new ApplyCondition(document.DocumentElement);
        }

        private static byte[] Hex(string hex)
        {
            // Two hex characters make one byte, so the 64-character key gives 32 bytes and the
            // 32-character IV gives 16.
            var bytes = new byte[hex.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }

            return bytes;
        }
    }
}
