/*
 * Checks that the FTP updater returns NO_CONNECTED for the changes file when its server variable
 * names a host with no FTP listener.
 */
using System;
using System.IO;
using mset.NSFtpUpdater;
using Xunit;

namespace mset.Tests
{
    public class UpdaterTests
    {
        [Fact]
        public void ChangesFromAServerThatCantBeReachedAreReportedAsNotConnected()
        {
            // Nothing listens on this machine's FTP port during the tests.
            Environment.SetEnvironmentVariable("MSET_UPDATE_SERVER", "localhost");
            // File.Delete does not throw when the file is absent, so this step is harmless on a
            // clean directory.
            File.Delete("changes.txt");

            Assert.Equal(FtpUpdater.FtpUpdaterResult.NO_CONNECTED, FtpUpdater.Instance.GetChangesFile());
        }
    }
}
