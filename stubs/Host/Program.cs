// Stands in for the host application: loads the plug-in through the toolkit stand-in's MEF container
// and does the host's part of the start.
using System;
using PELVOVANCare.Utilities.VCUtilities;
using PELVOVANCareToolkit.App;
using PELVOVANCareToolkit.Plugins;
using PELVOVANCareToolkit.PubSub;

namespace Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            AppCore.HostProcess = VCHostProcess.GUI;

            AppCore.ApplicationService.GetInstanceOf<IModuleInit>().Initialize();
            CrossModuleCommunication<ReloadManualVersionXME>.Subscribe(
                message => Console.WriteLine("ReloadManualVersionXME: " + message.EventTarget), DispatchThread.PublisherThread);
            CrossModuleCommunication<PluginLoadXME>.Publish(new PluginLoadXME { InitializedEvent = true });

            Console.WriteLine("LastManualUpdate: " + VCCommonFunc.GetRegistryValue("LastManualUpdate"));
            Console.WriteLine("LastManualUpdateResult: " + VCCommonFunc.GetRegistryValue("LastManualUpdateResult"));
        }
    }
}
