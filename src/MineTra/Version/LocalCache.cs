/*
 * Keeps the downloaded client under the user's local application data, in a Binary folder beside
 * an Installer folder, and creates both on construction. The constructor and any later
 * ValidateLocalCache call take the first .exe in Binary as the client and record its path and
 * product version. Empty deletes everything inside Binary but keeps the folder itself.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace MineTra.Version
{
    public class LocalCache
    {
        private DirectoryInfo       m_binaryFolder;
        private DirectoryInfo       m_installerFolder;

        public string               executablePath { get; private set; }
        public string               version { get; private set; }

        public LocalCache()
        {
            string cacheFolder = Path.Combine( Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MineTra" );
            m_binaryFolder = Directory.CreateDirectory( Path.Combine(cacheFolder, "Binary") );
            m_installerFolder = Directory.CreateDirectory( Path.Combine(cacheFolder, "Installer") );

            ValidateLocalCache();
        }

        public DirectoryInfo GetBinaryFolder()
        {
            return m_binaryFolder;
        }

        public DirectoryInfo GetInstallerFolder()
        {
            return m_installerFolder;
        }

        // Remove all that the binary folder holds
        public void Empty()
        {
            foreach( var file in m_binaryFolder.GetFiles() )
            {
                file.Delete();
            }

            foreach( var folder in m_binaryFolder.GetDirectories() )
            {
                folder.Delete( true );
            }
        }

        // Find the client's executable and read its version
        public void ValidateLocalCache()
        {
            executablePath = null;
            version = String.Empty;

            // Only the top level of Binary is searched, and with several .exe files the one
            // GetFiles lists first wins, in no guaranteed order.
            var executable = m_binaryFolder.GetFiles("*.exe").FirstOrDefault();
            if( executable != null )
            {
                executablePath = executable.FullName;
                // ProductVersion is null when the file carries no version resource, and version
                // then stays empty.
                version = FileVersionInfo.GetVersionInfo( executable.FullName ).ProductVersion ?? String.Empty;
            }
        }
    }
}
