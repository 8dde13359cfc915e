// Stands in for the host application's toolkit: the plug-in API types and the download service.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Net;
using System.Threading.Tasks;

namespace PELVOVANCareToolkit.APIs
{
    public enum PatchCategory
    {
        BIOS,
        VAIOCARE,
        CONTACT,
        BaseManual,
        LocalSiteContactXML
    }

    public class Patch
    {
        public string UrlPath { get; set; }

        public string DownLoadPath { get; set; }
    }

    public class DownloadCompleteEventArgs : EventArgs
    {
        public List<Patch> InstalledPatchList { get; set; }
    }

    public interface IDownloadManager
    {
        event EventHandler<DownloadCompleteEventArgs> DownLoadCompleted;

        void Download(List<Patch> patchList);
    }

    /// <summary>
    /// Downloads on a worker thread, then raises DownLoadCompleted once with the patches that arrived.
    /// </summary>
    [Export(typeof(IDownloadManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DownloadManager : IDownloadManager
    {
        public event EventHandler<DownloadCompleteEventArgs> DownLoadCompleted;

        public void Download(List<Patch> patchList)
        {
            Task.Run(() =>
            {
                var arrived = new List<Patch>();
                foreach (var patch in patchList)
                {
                    try
                    {
                        using (var client = new WebClient())
                        {
                            client.DownloadFile(patch.UrlPath, patch.DownLoadPath);
                        }
                        arrived.Add(patch);
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("Download of " + patch.UrlPath + " failed: " + e.Message);
                    }
                }

                var handler = DownLoadCompleted;
                if (handler != null)
                {
                    handler(this, new DownloadCompleteEventArgs { InstalledPatchList = arrived });
                }
            });
        }
    }

    public interface IHttpUpdate : IDisposable
    {
        bool ApplyUpdate(PatchCategory patchCategory);

        bool GetAvailableInformation(PatchCategory patchCategory);

        void ExecuteUpdate();

        bool ExtractFile();

        void CopyFile();
    }

    public interface IManualUpdateManager
    {
        bool IsPreinstall();

        bool IsManualVersionExist();
    }

    public class SystemInformation
    {
        public string ModelName { get; set; }
    }

    public interface ISystemInfomation
    {
        SystemInformation GetSystemInformation();
    }

    /// <summary>
    /// The machine model comes from the setting PELVOVAN_MODEL.
    /// </summary>
    [Export(typeof(ISystemInfomation))]
    public class SystemInfomation : ISystemInfomation
    {
        public SystemInformation GetSystemInformation()
        {
            return new SystemInformation { ModelName = Environment.GetEnvironmentVariable("PELVOVAN_MODEL") ?? string.Empty };
        }
    }
}
