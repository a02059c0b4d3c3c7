/*
 * Checks that CleanupLogFolder deletes files in the configured log folder that have not been read
 * for thirty days and keeps the newer ones.
 */
using System;
using System.IO;
using DallaVel.Settings;
using Xunit;

namespace DallaVel.Tests
{
    public class SettingsManagerTests
    {
        [Fact]
        public void CleanupDeletesLogFilesUnreadForThirtyDays()
        {
            // A randomly named folder under the temp path keeps the test away from real logs and
            // from other runs.
            string logFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            string oldLog = Path.Combine(logFolder, "old.log"), newLog = Path.Combine(logFolder, "new.log");
            File.WriteAllText(oldLog, "old");
            File.WriteAllText(newLog, "new");
            File.SetLastAccessTime(oldLog, DateTime.Now.AddDays(-31));

            var settings = new SettingsManager();
            settings.UserSettings.LogFolder = logFolder;
            settings.CleanupLogFolder();

            Assert.False(File.Exists(oldLog));
            Assert.True(File.Exists(newLog));
            Directory.Delete(logFolder, true);
        }
    }
}
