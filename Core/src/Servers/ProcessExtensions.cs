using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;


namespace Core.Servers;

internal static class ProcessExtensions
{
    /// <summary>
    /// Finds direct children through a WMI Win32_Process query on the parent id. Null input or any
    /// failure gives an empty sequence, so callers never have to handle an exception.
    /// </summary>
    public static IEnumerable<Process> GetChildProcesses(this Process process)
    {
        try
        {
            if (process == null)
            {
                return Enumerable.Empty<Process>();
            }

            var childs = new List<Process>();

            using var mos = new ManagementObjectSearcher(
                $@"select * from Win32_Process where ParentProcessID={process.Id}"
            );
            using var results = mos.Get();

            foreach (var managementBaseObject in results)
            {
                var mo = (ManagementObject)managementBaseObject;

                // A child that exits between the query and this call makes GetProcessById throw,
                // which drops the whole result to empty.
                childs.Add(Process.GetProcessById(
                    Convert.ToInt32(mo[@"ProcessID"]))
                );
            }

            return childs;
        }
        catch (Exception ex)
        {
            Logging.Logger.Error(ex, "Exception when trying to get sub processes.", nameof(ServerProcess));
        }

        return Enumerable.Empty<Process>();
    }

    /// <summary>
    /// Ends the child processes found, with their own children, then the process itself.
    /// </summary>
    public static void Kill(this Process process, bool entireProcessTree)
    {
        if (entireProcessTree)
        {
            foreach (var child in process.GetChildProcesses())
            {
                try
                {
                    child.Kill(true);
                }
                catch (Exception)
                {
                    // Already ended.
                }
            }
        }

        process.Kill();
    }
}
