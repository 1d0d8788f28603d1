/*
 * Runs one VersionUpdater through a successful download, a failing one and another successful one
 * from the test server. It checks that the reset at each start leaves no error or result over from
 * the download before.
 */
using MineTra.Download;
using Xunit;

namespace MineTra.Tests
{
    public class VersionUpdaterTests
    {
        private static void Download(VersionUpdater versionUpdater, string url)
        {
            versionUpdater.StartDownloading( url );
            // This is checked right after the call, because StartDownloading sets the flag before
            // the asynchronous request begins.
            Assert.True( versionUpdater.downloading );
            // Spins without sleeping until the completed handler clears the flag.
            while( versionUpdater.downloading )
            {
            }
        }

        [Fact]
        public void OneUpdaterServesSeveralDownloadsAndStartsCleanAfterAnError()
        {
            using( var server = new TestServer() )
            {
                var content = new byte[300000];
                // A fixed seed makes the content the same on every run.
                new System.Random( 7 ).NextBytes( content );
                server.files["/client.zip"] = content;
                var versionUpdater = new VersionUpdater();

                Download( versionUpdater, TestServer.ADDRESS + "client.zip" );
                Assert.False( versionUpdater.error );
                Assert.Equal( content, versionUpdater.result );
                Assert.Equal( 1f, versionUpdater.progress );

                Download( versionUpdater, TestServer.ADDRESS + "missing.zip" );
                Assert.True( versionUpdater.error );
                Assert.Null( versionUpdater.result );

                Download( versionUpdater, TestServer.ADDRESS + "client.zip" );
                Assert.False( versionUpdater.error );
                Assert.Equal( content, versionUpdater.result );
            }
        }
    }
}
