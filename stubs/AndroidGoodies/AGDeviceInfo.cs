// Stand-in for Android Goodies' AGDeviceInfo and AGEnvironment: no other app is installed unless a test installs one; external storage is a folder under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace DeadMosquito.AndroidGoodies
{
    public static class AGDeviceInfo
    {
        /// <summary>Stand-in only: the package names of the apps installed on the device.</summary>
        public static readonly HashSet<string> StandInInstalledPackages = new HashSet<string>();

        static AGDeviceInfo()
        {
            StandIn.OnReset += () => StandInInstalledPackages.Clear();
        }

        public static bool IsPackageInstalled(string package)
        {
            return package != null && StandInInstalledPackages.Contains(package);
        }
    }

    public static class AGEnvironment
    {
        public static string ExternalStorageDirectoryPath
        {
            get { return Path.Combine(Application.persistentDataPath, "ExternalStorage"); }
        }
    }
}
