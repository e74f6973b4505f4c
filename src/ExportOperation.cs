/*
 * Downloads one file from a document library as a byte array, building its URL from the
 * connection's site URL, the inherited Library and the serialized "filename", and authenticating
 * with the inherited user name, password and domain.
 */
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

        public byte[] executeDownload()
        {
            // The using block disposes the client once the download returns or throws.
            // DownloadData holds the whole file in memory, and a failed request surfaces as a
            // WebException that is not caught here.
            using (WebClient webClient = new WebClient())
            {
                webClient.Credentials = new NetworkCredential(Username, Password, DomainName);
                Uri url = new Uri(Utilities.CombineUri(this.Connection.GetSiteURL(), this.Library, this.Filename));

                return webClient.DownloadData(url);
            }
        }
    }
}
