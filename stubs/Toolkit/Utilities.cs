// Stands in for the host application's toolkit: its common functions, key utilities and update checks.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Xml;
using System.Xml.Schema;
using Microsoft.Win32;
using PELVOVANCareToolkit.KnownPath;

namespace PELVOVANCare.Utilities.VCUtilities
{
    public class VCCommonFunc
    {
        public static readonly VCCommonFunc Instance = new VCCommonFunc();

        /// <summary>
        /// HKEY_CURRENT_USER\Software\PELVOVAN Care, or the key under HKEY_CURRENT_USER that PELVOVAN_REGISTRY_KEY names.
        /// </summary>
        internal static string RegistryKey
        {
            get { return @"HKEY_CURRENT_USER\" + (Environment.GetEnvironmentVariable("PELVOVAN_REGISTRY_KEY") ?? @"Software\PELVOVAN Care"); }
        }

        public static string GetRegistryValue(string name)
        {
            return Convert.ToString(Registry.GetValue(RegistryKey, name, null)) ?? string.Empty;
        }

        public bool IsUserInAdminGroup()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }
    }

    public static class VCPathManager
    {
        /// <summary>
        /// The contacts schema beside the application's binaries.
        /// </summary>
        public static string ContactsXSDFilePath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Contacts.xsd"); }
        }
    }

    public class XsdValidation
    {
        /// <summary>
        /// Result is true when the xml file is valid against the schema, false on any validation or read error.
        /// </summary>
        public XsdValidation(string xmlPath, string xsdPath)
        {
            try
            {
                var settings = new XmlReaderSettings { ValidationType = ValidationType.Schema };
                settings.Schemas.Add(null, xsdPath);
                using (var reader = XmlReader.Create(xmlPath, settings))
                {
                    while (reader.Read())
                    {
                    }
                }

                Result = true;
            }
            catch (Exception)
            {
                Result = false;
            }
        }

        public bool Result { get; private set; }
    }
}

namespace PELVOVANCare.Utilities.KeyUtilities
{
    /// <summary>
    /// The update server's files are AES-256-CBC (PKCS7) encrypted under this key and IV.
    /// </summary>
    public static class Aes
    {
        private const string KeyHex = "042f92bbfbaaf152000561f7e9f1dd20947f9b1ac6079d0537273549ed8db4a1";
        private const string IvHex = "71441c28a1f20442d6be5c6f5c2313ec";

        /// <summary>
        /// Reads the source (a local path or an http URL) and hands back its plain text at position 0.
        /// </summary>
        public static void DecryptFile(string source, ref MemoryStream stream)
        {
            byte[] cipherText;
            if (source.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                using (var client = new WebClient())
                {
                    cipherText = client.DownloadData(source);
                }
            }
            else
            {
                cipherText = File.ReadAllBytes(source);
            }

            using (var aes = System.Security.Cryptography.Aes.Create())
            using (var decryptor = aes.CreateDecryptor(FromHex(KeyHex), FromHex(IvHex)))
            {
                stream = new MemoryStream(decryptor.TransformFinalBlock(cipherText, 0, cipherText.Length));
            }
        }

        private static byte[] FromHex(string hex)
        {
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }
    }
}

namespace UpdateCheckAPI
{
    /// <summary>
    /// Power and network state come from settings: PELVOVAN_BATTERY=1 (on battery), PELVOVAN_OFFLINE=1, PELVOVAN_DIALUP=1.
    /// </summary>
    public static class CUpdateEnvironmentCheck
    {
        /// <summary>
        /// Whether the drive of the data folder has this many megabytes free.
        /// </summary>
        public static bool IsDiskSpaceEnough(ulong megabytes)
        {
            var dataPath = Path.GetFullPath(new KnownPathManager().GetKnownPath(KnownPathManager.PathEnum.PlugInContent));
            var drive = DriveInfo.GetDrives()
                .Where(d => dataPath.StartsWith(d.RootDirectory.FullName, StringComparison.Ordinal))
                .OrderByDescending(d => d.RootDirectory.FullName.Length)
                .First();
            return (ulong)drive.AvailableFreeSpace / (1024 * 1024) >= megabytes;
        }

        public static bool IsPowerStateDC()
        {
            return IsSet("PELVOVAN_BATTERY");
        }

        public static bool IsInternetAvailable()
        {
            return !IsSet("PELVOVAN_OFFLINE");
        }

        public static bool IsInternetTypeDUN()
        {
            return IsSet("PELVOVAN_DIALUP");
        }

        private static bool IsSet(string name)
        {
            return Environment.GetEnvironmentVariable(name) == "1";
        }
    }
}
