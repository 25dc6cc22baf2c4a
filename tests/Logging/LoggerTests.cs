/*
 * Checks that Logger loses no entries when eight threads log while another task calls ForceSave in
 * a loop.
 */
using Logging;
using Xunit;

namespace Tests;

[Collection("Globals")]
public class LoggerTests
{
    [Fact]
    public void EntriesLoggedFromManyThreadsWhileSavingAllReachTheLogFile()
    {
        // A fresh GUID marks this run's lines, so older log files in the logs folder don't change
        // the count.
        string marker = Guid.NewGuid().ToString("N");
        bool logging = true;
        var saver = Task.Run(() =>
        {
            while (Volatile.Read(ref logging))
                Logger.ForceSave();
        });
        var threads = Enumerable.Range(0, 8).Select(_ => new Thread(() =>
        {
            for (int i = 0; i < 5000; i++)
                Logger.Info(marker);
        })).ToList();
        threads.ForEach(t => t.Start());
        threads.ForEach(t => t.Join());
        Volatile.Write(ref logging, false);
        saver.Wait();
        // This last ForceSave, after the saver has stopped, writes whatever was still pending. 8
        // threads × 5000 entries gives the expected 40000.
        Logger.ForceSave();

        var logs = Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs"), "*.log");
        Assert.Equal(40000, logs.SelectMany(File.ReadLines).Count(line => line.Contains(marker)));
    }
}
