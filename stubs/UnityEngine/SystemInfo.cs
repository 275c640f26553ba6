// Stands in for UnityEngine.SystemInfo.
using System;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceModel
        {
            // Returns the host machine's name, not a device model as Unity does.
            get { return Environment.MachineName; }
        }
    }
}
