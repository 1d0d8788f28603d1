/*
 * Drives the launcher's startup sequence from start to finish. It fetches the remote version
 * description. If the running product version differs from the remote launcher number, it replaces
 * the launcher. Otherwise it makes sure the local client matches the remote client version and
 * then starts it. Run calls the private steps in that fixed order, and each step reports a
 * ProcResult; a UserAbort or FatalError ends with ExitApplication. One VersionUpdater instance
 * serves every download, so its result holds whatever the latest download produced. Progress and
 * the current State are public properties that other code can read while Run works.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using MineTra.Download;
using MineTra.Version;
using MineTra.Properties;
using Ionic.Zip;

namespace MineTra
{
    public class AppContext
    {
        /// <summary>
        /// Coarse phase of Run, set through SetState: Initializing in the constructor, Downloading
        /// and Inflating inside the client update loop, and Launching just before the client
        /// starts. The launcher self-update path never changes it from Initializing.
        /// </summary>
        public enum State
        {
            Initializing,
            Downloading,
            Inflating,
            Launching
        }

        /// <summary>
        /// Outcome of a Run step. Run goes on only after Success and handles UserAbort and
        /// FatalError alike, by stopping and exiting.
        /// </summary>
        private enum ProcResult
        {
            Running,
            Success,
            UserAbort,
            FatalError
        }

        const MessageBoxIcon UPDATE_REQUIRED_ICON   = MessageBoxIcon.Asterisk;
        const MessageBoxIcon ERROR_CONNECTION_ICON  = MessageBoxIcon.Exclamation;
        const MessageBoxIcon ERROR_GENERAL_ICON     = MessageBoxIcon.Stop;

        private LocalCache          m_localCache;
        private RemoteVersion       m_remoteVersion;
        private VersionUpdater      m_versionUpdater;
        private State               m_state;

        /// <summary>
        /// Copied from VersionUpdater.progress while a download loop waits, so readers on other
        /// threads see the latest polled value. Both the launcher and client downloads share it.
        /// </summary>
        public float                downloadProgress { get; private set; }
        /// <summary>
        /// Counts only non-.exe entries extracted so far, but divides by the total entry count.
        /// </summary>
        public float                extractProgress  { get; private set; }
        public State                state { get { return m_state; } }

        /// <summary>
        /// The state is set before the helpers are built, so readers see Initializing from the
        /// start.
        /// </summary>
        public AppContext()
        {
            SetState( State.Initializing );

            m_localCache = new LocalCache();
            m_remoteVersion = new RemoteVersion();
            m_versionUpdater = new VersionUpdater();
        }

        /// <summary>
        /// Blocks the calling thread through downloads and message boxes. Every path ends in
        /// ExitApplication, including an unexpected exception, which the outer catch turns into a
        /// general error message first.
        /// </summary>
        public void Run()
        {
            try
            {
                // Without a remote version there is nothing to compare against, so a cancelled
                // fetch ends the application here.
                if (DownloadRemoteVersion() is var procResult && (procResult == ProcResult.FatalError || procResult == ProcResult.UserAbort))
                {
                    ExitApplication();
                    return;
                }

                // Compared with Equals against the running product version, so any mismatch, not
                // only a newer remote launcher, takes the self-update path.
                if (!Application.ProductVersion.Equals(m_remoteVersion.launcher.number))
                {
                    if (DownloadLatestLauncher() is var launcherResult && (launcherResult == ProcResult.UserAbort || launcherResult == ProcResult.FatalError))
                    {
                        ExitApplication();
                        return;
                    }

                    // The downloaded launcher bytes overwrite installer.exe in the installer
                    // folder before the user is told an update is required.
                    File.WriteAllBytes(Path.Combine(m_localCache.GetInstallerFolder().FullName, "installer.exe"), m_versionUpdater.result);
                    MessageBox.Show(Resources.TEXT_UPDATE_REQUIRED_TEXT, Resources.TEXT_UPDATE_REQUIRED_TITLE, MessageBoxButtons.OK, UPDATE_REQUIRED_ICON);

                    // The launcher exits afterwards whether or not the installer starts; a failed
                    // start only adds an error message.
                    if (LaunchInstaller() is var installerResult && (installerResult == ProcResult.FatalError || installerResult == ProcResult.UserAbort))
                    {
                        MessageBox.Show(Resources.TEXT_ERROR_GENERAL_TEXT, Resources.TEXT_ERROR_GENERAL_TITLE, MessageBoxButtons.OK, ERROR_GENERAL_ICON);
                    }

                    ExitApplication();
                    return;
                }

                // Repeats download and extraction until the cache reports the remote client
                // version. The check runs again after each ValidateLocalCache call.
                while ( !IsLocalVersionValid() )
                {
                    SetState( State.Downloading );
                    if ( DownloadLatestClient() is var downloadResult && ( downloadResult == ProcResult.UserAbort || downloadResult == ProcResult.FatalError ) )
                    {
                        ExitApplication();
                        return;
                    }

                    // The cache is emptied only after a successful download, so a cancelled or
                    // failed download leaves the existing files in place.
                    m_localCache.Empty();

                    try
                    {
                        SetState( State.Inflating );

                        string extractFolder = m_localCache.GetBinaryFolder().FullName;
                        // The archive is read straight from the downloaded bytes in memory; no zip
                        // file is written to disk.
                        using( var memStream = new MemoryStream(m_versionUpdater.result) )
                        {
                            using( var zip = ZipFile.Read(memStream) )
                            {
                                // Extract all but the exe
                                int totalEntries = zip.Entries.Count;
                                // Example: an archive of 10 entries with one .exe reaches 9 / 10 =
                                // 0.9 when this first pass ends.
                                int entriesExtracted = 0;
                                foreach( var file in zip )
                                {
                                    // EndsWith is case-sensitive here, so an entry named APP.EXE
                                    // is not matched and is extracted in this first pass.
                                    if( !file.FileName.EndsWith(".exe") )
                                    {
                                        // Files of the same name in the binary folder are replaced
                                        // without prompting.
                                        file.Extract( extractFolder, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently );
                                        entriesExtracted++;

                                        extractProgress = (float)entriesExtracted / totalEntries;
                                    }
                                }

                                // Extract the exe last
                                foreach( var file in zip )
                                {
                                    // The executable is written only after every other entry, so
                                    // it appears on disk after the rest of the files.
                                    if( file.FileName.EndsWith(".exe") )
                                    {
                                        file.Extract( extractFolder, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently );
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                        // A failure while reading or extracting the archive stops the launcher
                        // after a general error message instead of downloading again.
                        MessageBox.Show(Resources.TEXT_ERROR_GENERAL_TEXT, Resources.TEXT_ERROR_GENERAL_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                        ExitApplication();
                        return;
                    }

                    // Runs before the loop condition re-reads the cache's executablePath and
                    // version.
                    m_localCache.ValidateLocalCache();
                }

                SetState( State.Launching );

                if ( LaunchBrividor() is var launchResult && ( launchResult == ProcResult.FatalError || launchResult == ProcResult.UserAbort ) )
                {
                    MessageBox.Show(Resources.TEXT_ERROR_GENERAL_TEXT, Resources.TEXT_ERROR_GENERAL_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
            }
            catch
            {
                // Catches anything thrown by the steps that do not catch for themselves, such as
                // FetchRemoteVersion or Process.Start.
                MessageBox.Show(Resources.TEXT_ERROR_GENERAL_TEXT, Resources.TEXT_ERROR_GENERAL_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }

            ExitApplication();
        }

        private void ExitApplication()
        {
            Application.Exit();
        }

        /// <summary>
        /// A null or empty executable path means nothing usable is installed, whatever version the
        /// cache reports. Otherwise only a CompareTo result of exactly 0 counts, so a newer local
        /// version also triggers a download.
        /// </summary>
        private bool IsLocalVersionValid()
        {
            if ( String.IsNullOrEmpty(m_localCache.executablePath) )
            {
                return false;
            }

            return m_localCache.version.CompareTo(m_remoteVersion.client.number) == 0;
        }

        // Download latest version from the web
        private ProcResult DownloadLatestClient()
        {
            // Retries the client download for as long as the user picks Retry. Example: an error,
            // then Retry, then success gives Success; an error then Cancel gives UserAbort; an
            // exception from any call gives FatalError.
            try
            {
                DialogResult dialogResult = DialogResult.OK;

                do
                {
                    m_versionUpdater.StartDownloading( m_remoteVersion.client.url );
                    // Blocks this thread until the updater stops downloading, copying its progress
                    // on each pass.
                    while( m_versionUpdater.downloading )
                    {
                        downloadProgress = m_versionUpdater.progress;
                    }

                    // Either the error flag or a null result counts as failure and offers Retry or
                    // Cancel.
                    if( m_versionUpdater.error || m_versionUpdater.result == null )
                    {
                        dialogResult = MessageBox.Show(Resources.TEXT_ERROR_CONNECTION_TEXT, Resources.TEXT_ERROR_CONNECTION_TITLE, MessageBoxButtons.RetryCancel, ERROR_CONNECTION_ICON);
                    }
                } while( ( m_versionUpdater.error || m_versionUpdater.result == null ) && dialogResult != DialogResult.Cancel );

                // dialogResult stays OK unless a failure dialog was answered, and a Retry answer
                // followed by success also ends here with Success.
                if( dialogResult == DialogResult.Cancel )
                {
                    return ProcResult.UserAbort;
                }
                else
                {
                    return ProcResult.Success;
                }
            }
            catch
            {
                return ProcResult.FatalError;
            }
        }

        /// <summary>
        /// Uses the same retry loop as DownloadLatestClient, but with the launcher URL. Its bytes
        /// end up in the shared updater result, which Run writes out as installer.exe.
        /// </summary>
        private ProcResult DownloadLatestLauncher()
        {
            try
            {
                DialogResult dialogResult = DialogResult.OK;

                do
                {
                    m_versionUpdater.StartDownloading( m_remoteVersion.launcher.url );
                    while( m_versionUpdater.downloading )
                    {
                        downloadProgress = m_versionUpdater.progress;
                    }

                    if( m_versionUpdater.error || m_versionUpdater.result == null )
                    {
                        dialogResult = MessageBox.Show(Resources.TEXT_ERROR_CONNECTION_TEXT, Resources.TEXT_ERROR_CONNECTION_TITLE, MessageBoxButtons.RetryCancel, ERROR_CONNECTION_ICON);
                    }
                } while( ( m_versionUpdater.error || m_versionUpdater.result == null ) && dialogResult != DialogResult.Cancel );

                if( dialogResult == DialogResult.Cancel )
                {
                    return ProcResult.UserAbort;
                }
                else
                {
                    return ProcResult.Success;
                }
            }
            catch
            {
                return ProcResult.FatalError;
            }
        }

        // Attempt to download remote version (on fail, ask to retry or abort)
        private ProcResult DownloadRemoteVersion()
        {
            // Starts as a failure value so the loop body runs at least once.
            RemoteVersion.FetchResult fetchResult = RemoteVersion.FetchResult.NoConnection;

            DialogResult dialogResult = DialogResult.OK;
            // Loops until a fetch succeeds or the user cancels. Exceptions from FetchRemoteVersion
            // are not caught here and reach Run's outer catch.
            while( fetchResult != RemoteVersion.FetchResult.Success && dialogResult != DialogResult.Cancel )
            {
                fetchResult = m_remoteVersion.FetchRemoteVersion();

                if( fetchResult != RemoteVersion.FetchResult.Success )
                {
                    dialogResult = MessageBox.Show(Resources.TEXT_ERROR_CONNECTION_TEXT, Resources.TEXT_ERROR_CONNECTION_TITLE, MessageBoxButtons.RetryCancel, ERROR_CONNECTION_ICON);
                }
            }

            if( dialogResult == DialogResult.Cancel )
            {
                return ProcResult.UserAbort;
            }

            return ProcResult.Success;
        }

        /// <summary>
        /// Starts the cached executable with the binary folder as its working directory. A null
        /// process, or a WaitForInputIdle throw for a process without a message loop, maps to
        /// FatalError.
        /// </summary>
        private ProcResult LaunchBrividor()
        {
            var process = Process.Start(new ProcessStartInfo { FileName = m_localCache.executablePath, WorkingDirectory = m_localCache.GetBinaryFolder().FullName });
            if( process != null )
            {
                try
                {
                    process.WaitForInputIdle();
                    return ProcResult.Success;
                }
                catch( Exception ) { }
            }

            return ProcResult.FatalError;
        }

        /// <summary>
        /// Uses the same start-and-wait pattern as LaunchBrividor, applied to the installer.exe
        /// that Run has just written.
        /// </summary>
        private ProcResult LaunchInstaller()
        {
            var process = Process.Start(new ProcessStartInfo { FileName = Path.Combine(m_localCache.GetInstallerFolder().FullName, "installer.exe"), WorkingDirectory = m_localCache.GetInstallerFolder().FullName });
            if( process != null )
            {
                try
                {
                    process.WaitForInputIdle();
                    return ProcResult.Success;
                }
                catch( Exception ) { }
            }

            return ProcResult.FatalError;
        }

        private void SetState(State state)
        {
            m_state = state;
        }
    }
}
