/*
 * Checks LocalCache in a temporary cache folder. An emptied cache has no client, a copied exe is
 * found along with its version, and Empty clears the binary folder while the installer folder
 * remains.
 */
using System.IO;
using MineTra.Version;
using Xunit;

namespace MineTra.Tests
{
    public class LocalCacheTests
    {
        [Fact]
        public void ValidateLocalCacheFindsTheClientAndEmptyRemovesAllOfIt()
        {
            TestServer.UseTemporaryCache();
            var localCache = new LocalCache();
            localCache.Empty();
            localCache.ValidateLocalCache();
            Assert.Null( localCache.executablePath );
            Assert.Equal( "", localCache.version );

            // The launcher's own exe stands in for a client: its product version is known
            string binaryFolder = localCache.GetBinaryFolder().FullName;
            string client = Path.Combine( binaryFolder, "Client.exe" );
            // The exe is copied first, and a fresh LocalCache is built afterwards so that the
            // constructor's own validation picks it up.
            File.Copy( typeof(AppContext).Assembly.Location, client );
            Directory.CreateDirectory( Path.Combine(binaryFolder, "data") );
            File.WriteAllText( Path.Combine(binaryFolder, "data", "world.txt"), "world" );

            var filledCache = new LocalCache();
            Assert.Equal( client, filledCache.executablePath );
            Assert.Equal( "1.0.0.0", filledCache.version );

            filledCache.Empty();
            filledCache.ValidateLocalCache();
            Assert.Null( filledCache.executablePath );
            // This confirms the data subfolder went too, not only the top-level files.
            Assert.Empty( Directory.GetFileSystemEntries(binaryFolder) );
            Assert.True( filledCache.GetInstallerFolder().Exists );
        }
    }
}
