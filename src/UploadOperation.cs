/*
 * Uploads byte content as a file into a library through the Copy web service proxy. Each Field
 * becomes a FieldInformation whose value is resolved against the connection. The file goes to a
 * single URL built from the site URL, Library and Filename. The first copy result is then mapped
 * to a success or error ResultMessage, and SOAP faults are rethrown as ServiceException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SharePointService
{
    [DataContract]
    class UploadOperation : BaseOperation
    {

        [DataMember(Name = "fields")]
        public Field[] Fields { get; set; }

        [DataMember(Name = "filename")]
        public string Filename { get; set; }

        public ResultMessage execute(byte[] content)
        {
            try
            {
                CopyServ.Copy copyservice = this.Connection.GetCopyService();

                // Only one destination is sent, so the first result is the one that decides
                // success.
                String[] destinationUrls = new String[] { Utilities.CombineUri(this.Connection.GetSiteURL(), this.Library, this.Filename) };

                List<CopyServ.FieldInformation> fieldInfos = new List<CopyServ.FieldInformation>();
                // A null Fields array is handled the same way as an empty one.
                if (this.Fields != null)
                {
                    foreach (Field field in this.Fields)
                    {
                        CopyServ.FieldInformation f = new CopyServ.FieldInformation();
                        f.DisplayName = field.DisplayName;
                        f.InternalName = field.InternalName;
                        f.Type = field.SharePointType;
                        f.Value = field.GetInternalValue(this.Connection);
                        fieldInfos.Add(f);
                    }
                }
                if (fieldInfos.Count == 0)
                { // This is unusual, but we're trying to save a file with no fields.
                    // The array sent to the service therefore always holds at least one entry.
                    fieldInfos.Add(new CopyServ.FieldInformation { });
                }

                Console.WriteLine("content length=" + content.Length);
                // send the bytes to the service
                copyservice.CopyIntoItems(this.Filename, destinationUrls, fieldInfos.ToArray(),
                           content, out CopyServ.CopyResult[] results);

                // process the return results
                ResultMessage result = new ResultMessage();
                // Success is reported only when the first result's code is Success.
                if (results != null && results.Length > 0 && results[0].ErrorCode == CopyServ.CopyErrorCode.Success)
                    result.setSuccess();
                else
                {
                    // When the first result fails, the messages of all results are joined with a
                    // trailing newline each: failures "A" and "B" give "<Error>A\nB\n</Error>".
                    String errorMessages = "";
                    // Reached with results still null when the service returns none, and then no
                    // message is joined.
                    foreach (CopyServ.CopyResult copyResult in results ?? new CopyServ.CopyResult[0])
                    {
                        errorMessages = errorMessages + copyResult.ErrorMessage + "\n";
                    }
                    result.setError(errorMessages);
                }

                return result;
            }
            catch (System.Web.Services.Protocols.SoapException e)
            {
                // The SOAP fault is wrapped, so callers see a ServiceException rather than the
                // proxy's exception.
                throw new ServiceException(e);
            }
        }
    }
}
