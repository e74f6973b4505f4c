/*
 * Command-line entry point: the first argument picks an operation, the JSON request file named by
 * the second is read into that operation's class, the operation runs, and its result message is
 * printed. Upload reads the file named by the third argument, and export writes to it. The exit
 * code is 0 on success, 1 when a failure message was printed, and 2 for a usage error.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;

namespace SharePointService
{
    class Program
    {
        /// <summary>
        /// Reads the request file into the operation's class and runs it; the execute methods are
        /// not virtual, so each is called on its concrete class.
        /// </summary>
        public static int Main(string[] args)
        {
            // Upload and export need the third argument, stub takes it optionally, and the other
            // operations ignore any extra one; for example "upload req.json" alone prints usage
            // and returns 2.
            if (args.Length < 2 || (args.Length < 3 && (args[0] == "upload" || args[0] == "export")))
            {
                return Usage();
            }
            try
            {
                ResultMessage result;
                switch (args[0])
                {
                    case "stub":
                        StubOperation stub = Read<StubOperation>(args[1]);
                        result = args.Length > 2 ? stub.execute(File.ReadAllBytes(args[2])) : stub.execute();
                        break;
                    case "upload":
                        result = Read<UploadOperation>(args[1]).execute(File.ReadAllBytes(args[2]));
                        break;
                    case "export":
                        // Export writes the downloaded bytes to the third argument, replacing any
                        // existing file, and reports success itself because executeDownload gives
                        // bytes, not a ResultMessage.
                        File.WriteAllBytes(args[2], Read<ExportOperation>(args[1]).executeDownload());
                        result = ResultMessage.GetSuccessMessage();
                        break;
                    case "query":
                        result = Read<QueryOperation>(args[1]).execute();
                        break;
                    case "update":
                        result = Read<UpdateOperation>(args[1]).execute();
                        break;
                    case "delete":
                        result = Read<DeleteOperation>(args[1]).execute();
                        break;
                    default:
                        return Usage();
                }
                Console.WriteLine(result.GetMessage());
                return 0;
            }
            catch (ServiceException ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
            catch (Exception ex)
            {
                // Any other failure, such as an unreadable JSON request or a missing input file,
                // is wrapped in a ServiceException before its message is printed, so both catch
                // paths return 1.
                Console.WriteLine(new ServiceException(ex).Message);
                return 1;
            }
        }

        /// <summary>
        /// Deserializes the whole file as JSON into T; the stream is closed before the object is
        /// used.
        /// </summary>
        private static T Read<T>(string requestFile)
        {
            using (FileStream stream = File.OpenRead(requestFile))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
        }

        private static int Usage()
        {
            Console.WriteLine("usage: SharePointService.exe stub|upload|export|query|update|delete <request.json> [<file>]");
            return 2;
        }
    }
}
