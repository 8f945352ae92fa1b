/*
 * Fetches one file over FTP in binary passive mode, buffers the whole response in memory and
 * passes the bytes to CycleLogParser to be written as the cycle log CSV. The outcome is reported
 * as a status string rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace ObdaVel.Helpers
{
    public static class FTPFileDownloader
    {
        public static string DownloadFileViaFTP(string url, string username, string password, string downloadLocation, string domain = "")
        {
            Stream rs = null;
            byte[] buffer = null;
            try
            {
                var request = (FtpWebRequest)WebRequest.Create(url);

                request.UseBinary = true;
                request.UsePassive = true;
                // With KeepAlive false, the control connection is closed once this response is
                // done.
                request.KeepAlive = false;
                request.Method = WebRequestMethods.Ftp.DownloadFile;
                request.Credentials = new NetworkCredential(username, password, domain);
                using (var ftpResponse = (FtpWebResponse)request.GetResponse())
                {
                    rs = ftpResponse.GetResponseStream();
                    using (MemoryStream ms = new MemoryStream())
                    {
                        rs.CopyTo(ms);
                        buffer = ms.ToArray();
                    }
                }
                // The target path is downloadLocation followed directly by Constants.CycleLog,
                // with no separator added; a false result means the user declined to overwrite.
                if (CycleLogParser.CreateCycleLogCSVFile(downloadLocation + Constants.CycleLog, buffer))
                    return Constants.Success;
                else
                    return "File Download Failed";
            }
            catch (WebException webEx)
            {
                // FTP failures and any other exception, including ones raised while writing the
                // CSV, come back as the exception message.
                return webEx.Message;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
