/*
 * Runs the launcher end to end against the local test server. It compiles a small client at
 * runtime and serves it zipped alongside a manifest. It then checks that a first run downloads,
 * unpacks and starts the client, and that a second run starts the cached copy after fetching only
 * the manifest.
 */
using System.CodeDom.Compiler;
using System.IO;
using System.Text;
using System.Threading;
using Ionic.Zip;
using Microsoft.CSharp;
using MineTra.Version;
using Xunit;

namespace MineTra.Tests
{
    public class AppContextTests
    {
        // A client of the given version that leaves a mark in its working folder when it runs
        private static byte[] ClientArchive(string version)
        {
            // The path is fixed, so each call overwrites the previously compiled client.
            string exe = Path.Combine( Path.GetTempPath(), "MineTraTestClient.exe" );
            // The assembly version becomes the file's product version, which LocalCache reads. The
            // mark is written relative to the working folder, which the test expects to be the
            // binary folder.
            string source = "[assembly: System.Reflection.AssemblyVersion(\"" + version + "\")] static class Client { static void Main() { "
                + "System.IO.File.WriteAllText(\"launched.txt\", \"\"); System.Threading.Thread.Sleep(1000); } }";
            var results = new CSharpCodeProvider().CompileAssemblyFromSource( new CompilerParameters { GenerateExecutable = true, OutputAssembly = exe }, source );
            Assert.False( results.Errors.HasErrors );

            using( var zip = new ZipFile() )
            using( var stream = new MemoryStream() )
            {
                // The empty directory name puts the exe at the archive root, beside
                // data/world.txt.
                zip.AddFile( exe, "" );
                zip.AddEntry( "data/world.txt", "world" );
                zip.Save( stream );
                return stream.ToArray();
            }
        }

        // The client started: its mark appears within ten seconds
        private static void AssertLaunched(string launched)
        {
            for( int i = 0; i < 100 && !File.Exists(launched); i++ )
            {
                Thread.Sleep( 100 );
            }
            Assert.True( File.Exists(launched) );
        }

        [Fact]
        public void RunDownloadsUnpacksAndLaunchesTheClientThenLaunchesItFromTheCache()
        {
            using( var server = new TestServer() )
            {
                // Starting from an empty binary folder forces the first run to download.
                new LocalCache().Empty();
                // The launcher's own version: Application.ProductVersion read from the tests is the test assembly's
                server.files["/version.xml"] = Encoding.UTF8.GetBytes( TestServer.Manifest("1.0.0.0", "2.0.0.0") );
                server.files["/client.zip"] = ClientArchive( "2.0.0.0" );

                var appContext = new AppContext();
                appContext.Run();

                var localCache = new LocalCache();
                string launched = Path.Combine( localCache.GetBinaryFolder().FullName, "launched.txt" );
                Assert.Equal( AppContext.State.Launching, appContext.state );
                Assert.Equal( "2.0.0.0", localCache.version );
                Assert.True( File.Exists(Path.Combine(localCache.GetBinaryFolder().FullName, "data", "world.txt")) );
                AssertLaunched( launched );

                File.Delete( launched );
                new AppContext().Run();
                AssertLaunched( launched );
                Assert.Equal( new[] { "/version.xml", "/client.zip", "/version.xml" }, server.requests );
            }
        }
    }
}
