// Stands in for the host application: loads the plug-in through the toolkit stand-in's MEF container
// and does the host's part of the start; with the argument "contact", the support-contact module's part.
using System;
using System.IO;
using PELVOVANCare.Utilities.VCUtilities;
using PELVOVANCareToolkit.APIs;
using PELVOVANCareToolkit.App;
using PELVOVANCareToolkit.KnownPath;
using PELVOVANCareToolkit.Plugins;
using PELVOVANCareToolkit.PubSub;

namespace Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            AppCore.HostProcess = VCHostProcess.GUI;
            if (args.Length > 0 && args[0] == "contact")
            {
                Contact();
                return;
            }

            AppCore.ApplicationService.GetInstanceOf<IModuleInit>().Initialize();
            CrossModuleCommunication<ReloadManualVersionXME>.Subscribe(
                message => Console.WriteLine("ReloadManualVersionXME: " + message.EventTarget), DispatchThread.PublisherThread);
            CrossModuleCommunication<PluginLoadXME>.Publish(new PluginLoadXME { InitializedEvent = true });

            Console.WriteLine("LastManualUpdate: " + VCCommonFunc.GetRegistryValue("LastManualUpdate"));
            Console.WriteLine("LastManualUpdateResult: " + VCCommonFunc.GetRegistryValue("LastManualUpdateResult"));
        }

        /// <summary>
        /// The contact module's four calls in order, stopping where one returns false.
        /// </summary>
        private static void Contact()
        {
            var update = AppCore.ApplicationService.GetInstanceOf<IHttpUpdate>();
            var ok = update.GetAvailableInformation(PatchCategory.CONTACT);
            Console.WriteLine("GetAvailableInformation: " + ok);
            if (!ok)
            {
                return;
            }

            update.ExecuteUpdate();
            Console.WriteLine("ExecuteUpdate: done");
            ok = update.ExtractFile();
            Console.WriteLine("ExtractFile: " + ok);
            if (!ok)
            {
                return;
            }

            update.CopyFile();
            Console.WriteLine("CopyFile: done");
            var langregion = new KnownPathManager().GetKnownPath(KnownPathManager.PathEnum.PlugInContent) + "/Sony Corporation/PELVOVAN Care/Contact/langregion";
            if (Directory.Exists(langregion))
            {
                foreach (var file in Directory.GetFiles(langregion, "*", SearchOption.AllDirectories))
                {
                    Console.WriteLine("langregion: " + file.Substring(langregion.Length + 1));
                }
            }
        }
    }
}
