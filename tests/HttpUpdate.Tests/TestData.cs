using System;
using System.IO;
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
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "httpupdate-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id);
        public static readonly string Data = Path.Combine(Root, "data");
        public static readonly string Server = Path.Combine(Root, "server") + "/";
        public static readonly string Manual = Data + "/Sony Corporation/VAIO Care";
        public static readonly string LocalGuide = Manual + "/LocalSite/VAIO User Guide/US";

        private const string RegistryKey = @"Software\PELVOVAN Care Tests";

        static TestData()
        {
            Environment.SetEnvironmentVariable("PELVOVAN_DATA", Data);
            Environment.SetEnvironmentVariable("PELVOVAN_CASE_DATA", Path.Combine(Root, "case"));
            Environment.SetEnvironmentVariable("PELVOVAN_REGION", "US");
            Environment.SetEnvironmentVariable("PELVOVAN_MODEL", "PVC15A");
            Environment.SetEnvironmentVariable("PELVOVAN_MANUAL_FILE", LocalGuide + "/html/index.html");
            Environment.SetEnvironmentVariable("PELVOVAN_REGISTRY_KEY", RegistryKey);
        }

        /// <summary>
        /// Empties the data, server and case folders and the registry key, and goes back online on AC power.
        /// </summary>
        public static void Reset()
        {
            if (Directory.Exists(Root))
            {
                Directory.Delete(Root, true);
            }

            Directory.CreateDirectory(Server);
            Directory.CreateDirectory(Path.Combine(Root, "case"));
            Registry.CurrentUser.DeleteSubKeyTree(RegistryKey, false);
            Environment.SetEnvironmentVariable("PELVOVAN_OFFLINE", null);
            Environment.SetEnvironmentVariable("PELVOVAN_BATTERY", null);
        }

        public static void Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        /// <summary>
        /// Encrypts the text the way the update server's files are: AES-256-CBC under the stand-in's key and IV.
        /// </summary>
        public static void WriteEncrypted(string path, string text)
        {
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
            document.LoadXml("<ApplyCondition>" + groups + "</ApplyCondition>");
            return new ApplyCondition(document.DocumentElement);
        }

        private static byte[] Hex(string hex)
        {
            var bytes = new byte[hex.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }

            return bytes;
        }
    }
}
