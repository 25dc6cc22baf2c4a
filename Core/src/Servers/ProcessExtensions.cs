/*
 * Finds a process's direct children through a WMI query on Win32_Process, and ends a process,
 * optionally after its children. GetChildProcesses matches ParentProcessID against the process id
 * and turns each match into a Process. Kill walks those children before ending the process it was
 * called on. A failed lookup is logged and yields an empty sequence instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;


namespace Core.Servers;

internal static class ProcessExtensions
{
    public static IEnumerable<Process> GetChildProcesses(this Process process)
    {
        try
        {
            // A null process yields an empty sequence without running a query.
            if (process == null)
            {
                return Enumerable.Empty<Process>();
            }

            var children = new List<Process>();

            using var searcher = new ManagementObjectSearcher(
                $@"select * from Win32_Process where ParentProcessID={process.Id}"
            );
            using var results = searcher.Get();

            foreach (var managementBaseObject in results)
            {
                var managementObject = (ManagementObject)managementBaseObject;

                // If a child exits between the query and this lookup, GetProcessById throws, and
                // the catch below then drops the children already collected, so the caller gets an
                // empty sequence.
                children.Add(Process.GetProcessById(
                    Convert.ToInt32(managementObject[@"ProcessID"]))
                );
            }

            return children;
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
                // A failure on one child doesn't stop the loop, so the remaining children are
                // still ended.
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

        // Unlike the children, an exception here is not caught and reaches the caller.
        process.Kill();
    }
}
