using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using SelvaBex.Net.AxLabelCreator;

namespace LabelCreator.Utils
{
    /// <summary>
    /// Asks the update server for the newest version and its release notes.
    /// </summary>
    public class ServerVersion
    {
        private readonly string site;

        public ServerVersion(string site)
        {
            this.site = site;
            this.CurrentVersion = typeof(ServerVersion).Assembly.GetName().Version;
        }

        /// <summary>
        /// The server's newest version; null until an answer has been read.
        /// </summary>
        public Version AvailableVersion { get; private set; }

        /// <summary>
        /// The version of this library.
        /// </summary>
        public Version CurrentVersion { get; private set; }

        public bool HasUpdate
        {
            get { return this.AvailableVersion != null && this.AvailableVersion > this.CurrentVersion; }
        }

        /// <summary>
        /// The release notes of the versions newer than the current one, as the server sent them.
        /// </summary>
        public List<VersionWhatsNew> WhatsNew { get; private set; }

        /// <summary>
        /// Requests {site}version?clientVersion={CurrentVersion}. Any failure leaves
        /// AvailableVersion null.
        /// </summary>
        public void GetServerVersion()
        {
            this.AvailableVersion = null;
            this.WhatsNew = null;
            try
            {
                string json;
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    json = client.DownloadString(this.site + "version?clientVersion=" + Uri.EscapeDataString(this.CurrentVersion.ToString()));
                }
                LabelCreatorServerVersionResponse response = LabelCreatorServerVersionResponse.GetFromJsonString(json);
                this.AvailableVersion = Version.Parse(response.serverVersion);
                this.WhatsNew = response.whatsNew;
            }
            catch
            {
                // No answer (or an unreadable one): AvailableVersion stays null.
            }
        }
    }
}
