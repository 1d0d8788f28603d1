/*
 * Serves registered byte arrays over HTTP on a fixed local port, records each requested path in
 * order and answers 404 for anything else. A background thread handles one request at a time until
 * Dispose closes the listener. The assembly attribute runs the tests one after another, since they
 * share the port, the cache folder and its environment variable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MineTra.Tests
{
    // The update server of the tests, at the address that the tests' App.config names; also gives them a cache of their own
    public sealed class TestServer : IDisposable
    {
        public const string     ADDRESS = "http://127.0.0.1:8735/";

        private HttpListener    m_listener = new HttpListener();

        public Dictionary<string, byte[]> files { get; } = new Dictionary<string, byte[]>();
        /// <summary>
        /// Holds paths only, without the query string, with one entry per request, 404s included.
        /// </summary>
        public List<string>     requests { get; } = new List<string>();

        public TestServer()
        {
            UseTemporaryCache();
            m_listener.Prefixes.Add( ADDRESS );
            m_listener.Start();
            new Thread( Serve ) { IsBackground = true }.Start();
        }

        // LocalCache lives under the local application data folder, which Mono takes from XDG_DATA_HOME
        public static void UseTemporaryCache()
        {
            string folder = Path.Combine( Path.GetTempPath(), "MineTra.Tests" );
            // The variable stays set for the rest of the process, so every LocalCache created
            // afterwards shares this folder.
            Environment.SetEnvironmentVariable( "XDG_DATA_HOME", folder );
        }

        public static string Manifest(string launcherNumber, string clientNumber)
        {
            return String.Format( "<version><launcher><number>{0}</number><url>{2}installer.exe</url></launcher>"
                + "<client><number>{1}</number><url>{2}client.zip</url></client></version>", launcherNumber, clientNumber, ADDRESS );
        }

        private void Serve()
        {
            while( m_listener.IsListening )
            {
                HttpListenerContext context;
                try
                {
                    // Closing the listener makes GetContext throw, which ends the thread.
                    context = m_listener.GetContext();
                }
                catch( Exception )
                {
                    return;
                }

                string path = context.Request.Url.AbsolutePath;
                lock( requests )
                {
                    requests.Add( path );
                }

                byte[] content;
                if( files.TryGetValue(path, out content) )
                {
                    // Setting the length before writing sends the body unchunked, which gives
                    // WebClient a TotalBytesToReceive for its progress.
                    context.Response.ContentLength64 = content.Length;
                    context.Response.OutputStream.Write( content, 0, content.Length );
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            m_listener.Close();
        }
    }
}
