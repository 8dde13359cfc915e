// Stands in for the host application's toolkit: its messages and the services the plug-in calls.
// Each value comes from a setting (an environment variable) or the registry.
using System;
using System.ComponentModel.Composition;
using Microsoft.Win32;
using PELVOVANCare.Utilities.VCUtilities;

namespace PELVOVANCareToolkit.PubSub
{
    public class PluginLoadXME
    {
        public string EventTarget { get; set; }

        public bool InitializedEvent { get; set; }
    }

    public class ReloadManualVersionXME
    {
        public string EventTarget { get; set; }
    }

    public class QueryConfigSettingXME
    {
        public string EventTarget { get; set; }
    }
}

namespace PELVOVANCareToolkit.Plugins
{
    public interface IModuleInit
    {
        void Initialize();
    }
}

namespace PELVOVANCareToolkit.HighPrivilegeCommonFunc
{
    public interface IHighPrivilegeCommonFunc
    {
        void SetRegistryValue(string name, string value);
    }

    [Export(typeof(IHighPrivilegeCommonFunc))]
    public class HighPrivilegeCommonFunc : IHighPrivilegeCommonFunc
    {
        public void SetRegistryValue(string name, string value)
        {
            Registry.SetValue(VCCommonFunc.RegistryKey, name, value);
        }
    }
}

namespace PELVOVANCareToolkit.KnownPath
{
    public class KnownPathManager
    {
        public enum PathEnum
        {
            PlugInContent,
            FMN_CASE_RETENTION_DATA
        }

        /// <summary>
        /// PlugInContent: PELVOVAN_DATA; FMN_CASE_RETENTION_DATA: PELVOVAN_CASE_DATA.
        /// </summary>
        public string GetKnownPath(PathEnum pathEnum)
        {
            var name = pathEnum == PathEnum.PlugInContent ? "PELVOVAN_DATA" : "PELVOVAN_CASE_DATA";
            return Environment.GetEnvironmentVariable(name) ?? string.Empty;
        }
    }
}

namespace PELVOVANCareToolkit.Metrics
{
    /// <summary>
    /// The metrics server is not rebuilt: each item is one line on standard output.
    /// </summary>
    public static class MetricsController
    {
        public static void LogItem(string category, string item, string value)
        {
            Console.WriteLine("Metrics: " + category + " " + item + " " + value);
        }
    }
}

namespace PELVOVANCareToolkit.LanguageMappingMgr
{
    public interface ILanguageMapping
    {
        string VAIOManualFilePath { get; }
    }

    /// <summary>
    /// The installed guide's start file comes from the setting PELVOVAN_MANUAL_FILE.
    /// </summary>
    [Export(typeof(ILanguageMapping))]
    public class LanguageMapping : ILanguageMapping
    {
        public string VAIOManualFilePath
        {
            get { return Environment.GetEnvironmentVariable("PELVOVAN_MANUAL_FILE") ?? string.Empty; }
        }
    }
}

namespace PELVOVANCareToolkit.Localization
{
    public interface ILocalizationSupport
    {
        string GetCurrentRegion();
    }

    /// <summary>
    /// The region comes from the setting PELVOVAN_REGION.
    /// </summary>
    [Export(typeof(ILocalizationSupport))]
    public class LocalizationSupport : ILocalizationSupport
    {
        public string GetCurrentRegion()
        {
            return Environment.GetEnvironmentVariable("PELVOVAN_REGION") ?? string.Empty;
        }
    }
}
