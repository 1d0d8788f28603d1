/*
 * Tests RemoteVersion against the local test server. A served manifest is parsed into both
 * packages, while both a 404 and a stopped server report NoConnection.
 */
using System.Text;
using MineTra.Version;
using Xunit;

namespace MineTra.Tests
{
    public class RemoteVersionTests
    {
        [Fact]
        public void FetchRemoteVersionReadsTheManifestFromTheServerThatTheSettingNames()
        {
            using( var server = new TestServer() )
            {
                server.files["/version.xml"] = Encoding.UTF8.GetBytes( TestServer.Manifest("1.2.0.0", "3.4.0.0") );
                var remoteVersion = new RemoteVersion();

                Assert.Equal( RemoteVersion.FetchResult.Success, remoteVersion.FetchRemoteVersion() );
                Assert.Equal( "1.2.0.0", remoteVersion.launcher.number );
                // The URLs are whatever the manifest holds, and here Manifest prefixes them with
                // ADDRESS.
                Assert.Equal( TestServer.ADDRESS + "installer.exe", remoteVersion.launcher.url );
                Assert.Equal( "3.4.0.0", remoteVersion.client.number );
                Assert.Equal( TestServer.ADDRESS + "client.zip", remoteVersion.client.url );
            }
        }

        [Fact]
        public void FetchRemoteVersionFailsWhenTheServerAnswersAnErrorOrIsGone()
        {
            var remoteVersion = new RemoteVersion();
            // No files are registered, so /version.xml gets a 404.
            using( new TestServer() )
            {
                Assert.Equal( RemoteVersion.FetchResult.NoConnection, remoteVersion.FetchRemoteVersion() );
            }

            // The listener is closed by now, so the connection itself fails.
            Assert.Equal( RemoteVersion.FetchResult.NoConnection, remoteVersion.FetchRemoteVersion() );
        }
    }
}
