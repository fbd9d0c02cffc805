/*
 * Implements the FTP client with FtpWebRequest. Each operation builds a fresh request from the
 * FtpServer, credential and passive-mode properties, sends one FTP command, and returns a string:
 * the server's status text on success or the exception message on failure. Both listing methods
 * send the same detailed-list command and read the reply line by line. ListDirectories keeps only
 * "<DIR>" lines and listFiles keeps the rest; each rebuilds its dictionary and raises its event
 * per entry. Uploads and downloads copy in chunks and report remaining bytes. Paths are appended
 * directly after the server name, so they are expected to start with '/'.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace VelriLin
{
    public class FtpHelperClass : FtpClass
    {
        /// <summary>
        /// These field-like overrides hold their own handlers; subscribing through an FtpClass
        /// reference still reaches them because the base events are virtual.
        /// </summary>
        public override event DisplayDownloadDelegate downloadFile;
        public override event DisplayUploadDelegate uploadFile;

        public override event CollectFilesDelegate displayCollectFiles;

        public override event CollectDirectoryDelegate displayCollectDirectory;



        /// <summary>
        /// Empty, so the base constructor's call does nothing for this class.
        /// </summary>
        public override void FtpHelperMethod()
        {
            
        }

        /// <summary>
        /// Each run of spaces becomes one '#' and the result is split on '#', so "01-02-24  10:15AM
        /// 2048 a.txt" gives ["01-02-24", "10:15AM", "2048", "a.txt"].
        /// </summary>
        public override string[] resolveFiles(string filesString)
        {
            string val = string.Empty;
            // True while inside a run of spaces, so only the first space of a run adds a
            // separator.
            bool spaceAlert = false; 

            foreach (char ch in filesString)
            {
                if (ch == ' ')
                {
                    if (!spaceAlert)
                        val += "#";

                    spaceAlert = true;
                }
                else
                {
                    val = val + ch;

                    spaceAlert = false;
                }

            }


            // A leading space yields an empty first element and a trailing space an empty last
            // one; a '#' already in the text also splits there.
            return val.Split('#');

        }

        /// <summary>
        /// Drops only the space character; tabs and other whitespace are kept.
        /// </summary>
        public override string removeWhiteSpaces(string processString)
        {

            string val = string.Empty;

            foreach (char ch in processString)
            {
                if (ch != ' ')
                {
                    val += ch;
                }
            }

            return val;
        }


        /// <summary>
        /// Parses only DOS-style lines containing "&lt;DIR&gt;". After all spaces are removed, the
        /// text before the marker is the date and time; the name is the rest of the line after the
        /// marker, with its own spaces. "01-02-24 10:15AM  &lt;DIR&gt;  docs" gives date
        /// "01-02-2410:15AM" and name "docs".
        /// </summary>
        public string ListDirectories(string url)
        {
            // A new dictionary each call discards earlier results; the capacity only preallocates.
            listDirectoryCollection = new Dictionary<string, string>(100000);

            try
            {
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + FtpServer + url));
                request.Credentials = new NetworkCredential(this.FtpUserName, FtpPassword);
                request.UsePassive = FtpModeUsePassive;
                request.KeepAlive = true;
                request.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
                request.UseBinary = true;

                using FtpWebResponse response = (FtpWebResponse)request.GetResponse();
                Stream responseStream = response.GetResponseStream();
                using StreamReader reader = new StreamReader(responseStream);



                string line = reader.ReadLine();
                while (line != null)
                {
                    

                    if (line.IndexOf("<DIR>", 0) != -1)
                    {
                        string processString,processDate,directoryName;

                        processString = removeWhiteSpaces(line);

                        // The index is taken from the space-free string, because the marker's
                        // position differs from the one in the original line.
                        processDate = processString.Substring(0, processString.IndexOf("<DIR>",0));
                        // Adding 5 skips the five characters of "<DIR>".
                        directoryName = line.Substring(line.IndexOf("<DIR>", 0) + 5).TrimStart(' ');

                       


                        // A repeated directory name makes Add throw; the catch then returns the
                        // message, and entries added before it stay in the dictionary.
                        listDirectoryCollection.Add(directoryName, processDate);
                        this.displayCollectDirectory?.Invoke(directoryName, processDate);
                    }


                    line = reader.ReadLine();
                }


                reader.Close();
                response.Close();

                // Unlike listFiles, success returns the fixed "ok" rather than the server status.
                return "ok";
            }
            catch (Exception error)
            {
                return error.Message.ToString();
            }
        }

        /// <summary>
        /// Directory lines are skipped. Every other line must split into date, time, size and name,
        /// in that order; the name is the rest of the line.
        /// </summary>
        public override string listFiles(string url)
        {
            listFileCollection = new Dictionary<string, string>(100000);


            try
            {
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + FtpServer + url));
                request.Credentials = new NetworkCredential(this.FtpUserName, FtpPassword);
                request.KeepAlive = true;
                request.UsePassive = FtpModeUsePassive;
                request.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
                request.UseBinary = true;

                using FtpWebResponse response = (FtpWebResponse)request.GetResponse();
                Stream responseStream = response.GetResponseStream();
                using StreamReader reader = new StreamReader(responseStream);



                string line = reader.ReadLine();
                while (line != null)
                {


                    if (line.IndexOf("<DIR>", 0) != -1)
                    {
                        // Folder lines are left to ListDirectories.
                    }
                    else
                    {
                        // With runs of spaces collapsed, index 0 is the date, 1 the time and 2 the
                        // size.
                        string[] processFileArray = resolveFiles(line);
                        // A line with fewer than four fields, or a file name seen twice at the Add
                        // below, throws and ends the listing with the message; earlier entries
                        // remain.
                        string fileName = line.Split(new char[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries)[3];
                        // The size is whole kilobytes by integer division: 2047 bytes gives "1"
                        // and 500 gives "0". A non-numeric size throws and ends the listing with
                        // the message.
                        listFileCollection.Add(fileName, (long.Parse(processFileArray[2]) / 1024).ToString());

                        // The date passed on joins date and time with '-', so "01-02-24" and
                        // "10:15AM" give "01-02-24-10:15AM"; the dictionary keeps only the size.
                        this.displayCollectFiles?.Invoke(fileName, (long.Parse(processFileArray[2]) / 1024).ToString(), processFileArray[0] + "-" + processFileArray[1]);
                    }


                    line = reader.ReadLine();
                }


                reader.Close();
                response.Close();

                return response.StatusDescription.ToString();
            }
            catch (Exception error)
            {
                return error.Message.ToString();
            }
        }


        public override string FtpMakeDirectory(string serverUri)
        {
            try
            {
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + FtpServer + serverUri));
                request.Credentials = new NetworkCredential(this.FtpUserName, FtpPassword);
                request.UsePassive = FtpModeUsePassive;
                request.KeepAlive = false;
                request.UseBinary = true;
                request.Method = WebRequestMethods.Ftp.MakeDirectory;
                
                // The command is sent here; a server refusal surfaces as a WebException and is
                // caught below.
                FtpWebResponse response = (FtpWebResponse)request.GetResponse();


                response.Close();

                return response.StatusDescription.ToString();
            }
            catch (Exception error)
            {
                // Only the three single-command methods prefix failures with "error-", so their
                // callers can tell a failure from status text by that prefix.
                return "error-" + error.Message.ToString();
            }
        }

        public override string FtpRemoveDirectory(string serverUri)
        {

            try
            {
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + FtpServer + serverUri));
                request.Credentials = new NetworkCredential(this.FtpUserName, FtpPassword);
                request.UsePassive = FtpModeUsePassive;
                request.KeepAlive = false;
                request.UseBinary = true;
                request.Method = WebRequestMethods.Ftp.RemoveDirectory;

                FtpWebResponse response = (FtpWebResponse)request.GetResponse();


                response.Close();

                return response.StatusDescription.ToString();
            }
            catch (Exception error)
            {
                return "error-" + error.Message.ToString();
            }
        }

        public override string FtpDeleteFile(string serverUri)
        {
            try
            {
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + FtpServer + serverUri));
                request.Credentials = new NetworkCredential(this.FtpUserName, FtpPassword);
                request.UsePassive = FtpModeUsePassive;
                request.KeepAlive = false;
                request.UseBinary = true;
                request.Method = WebRequestMethods.Ftp.DeleteFile;

                FtpWebResponse response = (FtpWebResponse)request.GetResponse();


                response.Close();

                return response.StatusDescription.ToString();
            }
            catch (Exception error)
            {
                return "error-" + error.Message.ToString();
            }
           
        }

         public override string FtpFileUpload(string fileName, string url)
        {
            try
            {
                FileInfo file = new FileInfo(fileName);

                // url is the target directory and the local file's name is appended, so url should
                // end with '/'.
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + this.FtpServer + url + file.Name));
             
                request.Credentials = new NetworkCredential(this.FtpUserName, FtpPassword);
                request.UsePassive = FtpModeUsePassive;

                request.KeepAlive = false;



                request.Method = WebRequestMethods.Ftp.UploadFile;

                request.UseBinary = true;
                request.ContentLength = file.Length;

                // One percent of the file, but at least 1024 bytes: a 512000-byte file gives
                // 5120-byte chunks, and a 50000-byte file gives 1024.
                long chunkLength = Math.Max(file.Length / 100, 1024);

                byte[] buff = new byte[chunkLength];

                using FileStream fileBytes = file.OpenRead();

                using Stream streamSending = request.GetRequestStream();

                int contentLength = fileBytes.Read(buff, 0, (int)chunkLength);

                // Counts down the bytes still to send, starting from the full file length.
                long fileBalanceLength = fileBytes.Length;

                while (contentLength != 0)
                {
                    streamSending.Write(buff, 0, contentLength);

                    fileBalanceLength = fileBalanceLength - contentLength;
                    contentLength = fileBytes.Read(buff, 0, (int)chunkLength);

                    // The handler gets the total and the remaining bytes, only while some remain:
                    // a 3000-byte file in 1024-byte chunks reports 1976, then 952, and nothing
                    // after the last chunk.
                    if((fileBalanceLength > 0) && (this.uploadFile != null))
                    this.uploadFile.Invoke(fileBytes.Length, fileBalanceLength);
                }


                // The request stream must be closed before GetResponse, which then waits for the
                // server's reply to the finished transfer.
                streamSending.Close();
                fileBytes.Close();

                using FtpWebResponse response = (FtpWebResponse)request.GetResponse();

                return response.StatusDescription.ToString();
            }
            catch (Exception error)
            {
                return error.Message.ToString();
            }
        }

        public override long FtpFileSize(string url)
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri(url));
            request.Credentials = new NetworkCredential(this.FtpUserName, FtpPassword);

            request.Method = WebRequestMethods.Ftp.GetFileSize;
            request.UseBinary = true;
            request.UsePassive = FtpModeUsePassive;

            FtpWebResponse response = (FtpWebResponse)request.GetResponse();

            // The server's reply to the size command is exposed as the response's ContentLength.
            long fileSize = response.ContentLength;

            response.Close();

            return fileSize;


        }

        public override string FtpFileDownload(string fileUrl, string downloadPath)
        {
            try
            {
                // Only the last segment is reused locally: the file is written to downloadPath
                // plus that name, so downloadPath should end with a separator, and FileMode.Create
                // overwrites an existing file.
                FileInfo file = new FileInfo(fileUrl);

                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + FtpServer + file.ToString()));
                request.Credentials = new NetworkCredential(this.FtpUserName, FtpPassword);
                request.UsePassive = FtpModeUsePassive;
                request.UseBinary = true;
                request.KeepAlive = false;

                request.Method = WebRequestMethods.Ftp.DownloadFile;

                using FtpWebResponse response = (FtpWebResponse)request.GetResponse();

                Stream responseStream = response.GetResponseStream();

                using FileStream fileStream = new FileStream(downloadPath + file.Name, FileMode.Create, FileAccess.Write);

                // A separate size request supplies the total for progress, sent while the download
                // response is still open.
                long fileBalanceLength = FtpFileSize("ftp://" + FtpServer + file.ToString());

                // One percent of the size, clamped between 1 KB and 1 MB: 52428800 bytes gives
                // 524288, and 524288000 gives the 1048576 cap.
                byte[] buff = new byte[Math.Min(Math.Max(fileBalanceLength / 100, 1024), 1024 * 1024)];
                int contentLength = responseStream.Read(buff, 0, buff.Length);

                long totalDownloadSize = fileBalanceLength;

                while (contentLength != 0)
                {
                    fileStream.Write(buff, 0, contentLength);

                    fileBalanceLength = fileBalanceLength - contentLength;
                    contentLength = responseStream.Read(buff, 0, buff.Length);

                    // As with upload, the handler gets the total and the remaining bytes, and the
                    // final chunk is not reported.
                    if ((fileBalanceLength > 0) && (this.downloadFile != null))
                    this.downloadFile.Invoke(totalDownloadSize, fileBalanceLength);
                }



                fileStream.Close();
                responseStream.Close();


                return response.StatusDescription.ToString();
            }
            catch (Exception error)
            {
                return error.Message.ToString();
            }
           
        }
    }
}
