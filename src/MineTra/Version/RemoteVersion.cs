/*
 * Downloads the XML version manifest from the URL in the versionUrl app setting and reads two
 * packages from it, launcher and client, each with a version number and a download URL. A
 * WebException during the download becomes NoConnection and leaves both properties as they were.
 * Other failures, such as malformed XML, propagate to the caller.
 */
using System.Configuration;
using System.Net;
using System.Xml;

namespace MineTra.Version
{
    public class RemoteVersion
    {
        public enum FetchResult
        {
            Success,
            NoConnection
        }

        public class Package
        {
            public string           number;
            public string           url;
        }

        public Package              launcher { get; private set; }
        public Package              client { get; private set; }

        // Download the version manifest from the update server that the config file names
        public FetchResult FetchRemoteVersion()
        {
            string manifest;
            try
            {
                using( var webClient = new WebClient() )
                {
                    manifest = webClient.DownloadString( ConfigurationManager.AppSettings["versionUrl"] );
                }
            }
            catch( WebException )
            {
                // An HTTP error status such as 404 also lands here, because WebClient raises
                // WebException for it.
                return FetchResult.NoConnection;
            }

            var document = new XmlDocument();
            document.LoadXml( manifest );

            launcher = ReadPackage( document.SelectSingleNode("version/launcher") );
            client = ReadPackage( document.SelectSingleNode("version/client") );
            return FetchResult.Success;
        }

        private static Package ReadPackage(XmlNode node)
        {
            return new Package { number = XMLHelper.GetChildString(node, "number"), url = XMLHelper.GetChildString(node, "url") };
        }
    }
}
