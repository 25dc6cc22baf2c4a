namespace AppGlobals
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Management;
    using System.Net;
    using System.Net.Sockets;

    public static class SystemInfo
    {
        /// <summary>
        ///     Address GetLocalIp routes towards to find the outgoing interface; nothing is sent to it.
        /// </summary>
        public static string LocalIpProbeAddress { get; set; } = "8.8.8.8";

        /// <summary>
        ///     Returns local ip address by establishing a socket connection. Yields 127.0.0.1 if no internet connection is
        ///     found.
        /// </summary>
        public static string GetLocalIp()
        {
            // A UDP connect sends no packet; it only makes the OS choose the outgoing interface,
            // whose address is then read.
            try
            {
                using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP))
                {
                    // Any port works here; the host only selects the route.
                    socket.Connect(LocalIpProbeAddress, 65530);
                    return (socket.LocalEndPoint as IPEndPoint).Address.ToString();
                }
            }
            catch (Exception)
            {
                return "127.0.0.1";
            }
        }

        /// <summary>Reads out java version with 'java -version'.</summary>
        /// <returns>Java version on success, otherwise an unknown version.</returns>
        public static JavaVersion GetJavaVersion()
        {
            try
            {
                // The version is the first stderr line; the rest is read to the end before the
                // process is waited for.
                using var process = Process.Start(new ProcessStartInfo
                {
                    FileName = "java.exe",
                    Arguments = " -version",
                    CreateNoWindow = true,
                    RedirectStandardError = true,
                    UseShellExecute = false
                });

                // java prints its version to standard error, not standard output, which is why
                // stderr is redirected.
                var version = new JavaVersion(process.StandardError.ReadLine());
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                return version;
            }
            catch (Exception)
            {
                // Thrown when java.exe is not on the PATH or cannot start.
                return new JavaVersion("Unknown", "Unknown");
            }
        }

        /// <summary>Gets the total amount of physical memory (including unused modules) in bytes.</summary>
        /// <returns>Size of total physical memory. Yields 0 if fails.</returns>
        public static long GetTotalMemoryInBytes()
        {
            try
            {
                // Sums Capacity over all installed modules; a machine with two 8 GiB modules
                // returns 17179869184.
                using var searcher = new ManagementObjectSearcher("SELECT Capacity FROM Win32_PhysicalMemory");
                using var results = searcher.Get();
                return results.Cast<ManagementObject>()
                    .Sum(x => Convert.ToInt64(x.Properties["Capacity"].Value));
            }
            catch (Exception ex)
            {
                // Returns 0 on failure, so callers cannot tell failure from an empty result.
                Logging.Logger.Error(ex, "Failed to retrieve total amount of physical memory.", "SystemInfo");
                return 0;
            }
        }

        /// <summary>Gets the total amount of physical memory (including unused modules) in gigabytes.</summary>
        public static int GetTotalMemoryInGigaBytes()
        {
            // Rounded up, so 15.9 GiB reports as 16; a failed query reports 0.
            return Convert.ToInt32(Math.Ceiling(GetTotalMemoryInBytes() / 1024.0 / 1024.0 / 1024.0));
        }

        /// <summary>Gets the current operating systems architecture name.</summary>
        public static string GetOperatingSystemArchitecture()
        {
            // Any 64-bit OS is reported as "amd64", including ARM64.
            return Environment.Is64BitOperatingSystem ? "amd64" : "x86";
        }

        /// <summary>Gets name of current operating system.</summary>
        /// <returns>Operating system name.</returns>
        public static string GetOperatingSystemName()
        {
            try
            {
                // When there is no result, "Unknown" is passed on and comes back unchanged from
                // GetCleanOSName.
                using var searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem");
                using var results = searcher.Get();
                var operatingSystemName =
                    (results.Cast<ManagementObject>()
                        .Select(x => x.GetPropertyValue("Caption")).FirstOrDefault() ?? "Unknown").ToString();
                return GetCleanOSName(operatingSystemName);
            }
            catch (Exception)
            {
                // ignore
            }

            return "Unknown";
        }

        /// <summary>Gets type of current operating system.</summary>
        /// <returns>Operating system type.</returns>
        public static string GetOperatingSystemType()
        {
            try
            {
                using var searcher = new ManagementObjectSearcher("SELECT ProductType FROM Win32_OperatingSystem");
                using var results = searcher.Get();
                var productType =
                    results.Cast<ManagementObject>()
                        .Select(x => x.GetPropertyValue("ProductType")).FirstOrDefault();
                if (productType == null)
                    return "Unknown";

                // ProductType 1 is a workstation; 2 (domain controller) and 3 (server) both count
                // as server. Other values fall through to "Unknown".
                switch (productType.ToString())
                {
                    case "1":
                        return "Windows";
                    case "3":
                    case "2":
                        return "Windows Server";
                }
            }
            catch (Exception)
            {
                // ignore
            }

            return "Unknown";
        }

        /// <summary>Cleans a Windows operating systems name.</summary>
        /// <param name="name">Unformatted name.</param>
        private static string GetCleanOSName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return "Unknown";

            name = name.Replace("Microsoft ", "");
            var lowerCaseName = name.ToLower();
            // Order matters: "2012 r2" and "2008 r2" are checked before their plain years, and
            // "windows 8.1" before "windows 8", because Contains would otherwise match the shorter
            // name first.
            if (lowerCaseName.Contains("server"))
            {
                if (lowerCaseName.Contains("server 2022"))
                    return "Windows Server 2022";
                if (lowerCaseName.Contains("server 2019"))
                    return "Windows Server 2019";
                if (lowerCaseName.Contains("server 2016"))
                    return "Windows Server 2016";
                if (lowerCaseName.Contains("server 2012 r2"))
                    return "Windows Server 2012 R2";
                if (lowerCaseName.Contains("server 2012"))
                    return "Windows Server 2012";
                // This check comes after the 2012 checks, so a name containing both would be
                // reported as a 2012 server.
                if (lowerCaseName.Contains("home server 2011"))
                    return "Windows Home Server 2011";
                if (lowerCaseName.Contains("server 2008 r2"))
                    return "Windows Server 2008 R2";
                if (lowerCaseName.Contains("server 2008"))
                    return "Windows Server 2008";
            }

            if (lowerCaseName.Contains("windows 11"))
                return "Windows 11";
            if (lowerCaseName.Contains("windows 10"))
                return "Windows 10";
            if (lowerCaseName.Contains("windows 8.1"))
                return "Windows 8.1";
            if (lowerCaseName.Contains("windows 8"))
                return "Windows 8";
            if (lowerCaseName.Contains("windows 7"))
                return "Windows 7";
            if (lowerCaseName.Contains("windows vista"))
                return "Windows Vista";
            if (lowerCaseName.Contains("windows xp"))
                return "Windows XP";

            // Unrecognized names are returned with "Microsoft " removed but otherwise in their
            // original casing.
            return name;
        }
    }
}
