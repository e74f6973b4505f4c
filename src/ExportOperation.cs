using System;
using System.Runtime.Serialization;
using System.Net;
using System.Xml.Serialization;

namespace SharePointService
{
    /// <summary>
    /// throws exceptions when something wrong happens
    /// </summary>
    [DataContract]
    class ExportOperation : BaseOperation
    {
        [DataMember(Name = "filename")]
        public string Filename { get; set; }

        /// <summary>
        /// Returns the whole file in memory as one byte array.
        /// </summary>
        public byte[] executeDownload()
        {
            using (WebClient webClient = new WebClient())
            {
                webClient.Credentials = new NetworkCredential(Username, Password, DomainName);
                String[] parts = new String[] {
                   this.Connection.GetSiteURL(), 
                   this.Library, 
                   this.Filename 
                };
                String m_url = Utilities.CombineUri(parts);
                Uri url = new Uri(m_url);

                // Downloads the file at site URL + library + filename with the operation's own
                // credentials; any HTTP failure surfaces as a WebException, since this method has no
                // catch.
                byte[] buffer = webClient.DownloadData(url);
                return buffer;
            }
        }
    }
}
