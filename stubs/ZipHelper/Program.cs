// Stands in for the host application's unzip helper ZipHelper.exe: extracts the zip named by the first
// argument into the folder named by the second.
using System.IO.Compression;

namespace ZipHelper
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            ZipFile.ExtractToDirectory(args[0], args[1]);
        }
    }
}
