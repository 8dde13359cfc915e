// Stands in for the host application's toolkit: the application core and cross-module messaging.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Threading.Tasks;

namespace PELVOVANCareToolkit.App
{
    public enum VCHostProcess
    {
        Unknown,
        GUI
    }

    public enum DispatchThread
    {
        PublisherThread,
        GenericThreadPool
    }

    public static class AppCore
    {
        /// <summary>
        /// Set by the host at start.
        /// </summary>
        public static VCHostProcess HostProcess { get; set; }

        public static class ApplicationService
        {
            // One container over the assemblies in the application's folder.
            private static readonly Lazy<CompositionContainer> Container = new Lazy<CompositionContainer>(
                () => new CompositionContainer(new DirectoryCatalog(AppDomain.CurrentDomain.BaseDirectory), true));

            public static T GetInstanceOf<T>()
            {
                return Container.Value.GetExportedValueOrDefault<T>();
            }
        }
    }

    public class CrossModuleCallbackData
    {
        public string PluginName { get; set; }

        public object PluginReply { get; set; }
    }

    public static class CrossModuleCommunication<T>
    {
        private static readonly List<KeyValuePair<Action<T>, DispatchThread>> Subscribers = new List<KeyValuePair<Action<T>, DispatchThread>>();

        public static void Subscribe(Action<T> action, DispatchThread dispatchThread)
        {
            lock (Subscribers)
            {
                Subscribers.Add(new KeyValuePair<Action<T>, DispatchThread>(action, dispatchThread));
            }
        }

        /// <summary>
        /// Runs every subscriber of T and returns once they have run.
        /// </summary>
        public static void Publish(T message)
        {
            List<KeyValuePair<Action<T>, DispatchThread>> subscribers;
            lock (Subscribers)
            {
                subscribers = Subscribers.ToList();
            }

            var tasks = new List<Task>();
            foreach (var subscriber in subscribers)
            {
                var action = subscriber.Key;
                if (subscriber.Value == DispatchThread.GenericThreadPool)
                {
                    tasks.Add(Task.Run(() => action(message)));
                }
                else
                {
                    action(message);
                }
            }

            Task.WaitAll(tasks.ToArray());
        }

        /// <summary>
        /// Calls back with the replies of the loaded modules that answer T; this host loads no other module.
        /// </summary>
        public static void Ask(T message, Action<CrossModuleCallbackData[]> callback)
        {
            callback(new CrossModuleCallbackData[0]);
        }
    }
}
