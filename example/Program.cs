/*
 * Parses six arguments, builds one passive-mode client and prints every progress and listing event
 * it raises. It then runs a round trip against one remote folder: make it, upload the local file
 * into it, list folders and files, read the file's size, download it, delete it and remove the
 * folder. Each job's returned string is printed as it is. The program exits 0 once all jobs have
 * run, whatever they returned.
 */
using System;
using System.IO;

namespace VelriLin.Example
{
    /// <summary>
    /// Runs each job of FtpHelperClass in turn and prints its result and the events it raises.
    /// Usage: server(host:port) user password localFile remoteFolder downloadFolder
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 6)
            {
                Console.WriteLine("usage: server(host:port) user password localFile remoteFolder downloadFolder");
                return 1;
            }

            FtpHelperClass ftp = new FtpHelperClass { FtpServer = args[0], FtpUserName = args[1], FtpPassword = args[2], FtpModeUsePassive = true };
            ftp.uploadFile += (total, left) => Console.WriteLine("  uploadFile: " + left + " of " + total + " bytes left");
            ftp.downloadFile += (total, left) => Console.WriteLine("  downloadFile: " + left + " of " + total + " bytes left");
            ftp.displayCollectFiles += (name, sizeKb, date) => Console.WriteLine("  displayCollectFiles: " + name + ", " + sizeKb + " KB, " + date);
            ftp.displayCollectDirectory += (name, date) => Console.WriteLine("  displayCollectDirectory: " + name + ", " + date);

            string fileName = Path.GetFileName(args[3]);
            // Upload, listing and download take the folder with slashes on both ends, while making
            // and removing it use it without the trailing slash.
            string folder = "/" + args[4] + "/";
            // Trimming any trailing separator first leaves exactly one, so both out/ and out
            // become out/.
            string downloadFolder = Path.TrimEndingDirectorySeparator(args[5]) + Path.DirectorySeparatorChar;

            Console.WriteLine("FtpMakeDirectory: " + ftp.FtpMakeDirectory("/" + args[4]));
            Console.WriteLine("FtpFileUpload: " + ftp.FtpFileUpload(args[3], folder));
            Console.WriteLine("ListDirectories: " + ftp.ListDirectories("/"));
            Console.WriteLine("listFiles: " + ftp.listFiles(folder));
            Console.WriteLine("FtpFileSize: " + ftp.FtpFileSize("ftp://" + args[0] + folder + fileName));
            Console.WriteLine("FtpFileDownload: " + ftp.FtpFileDownload(folder + fileName, downloadFolder));
            // The file is deleted before the folder is removed, so the folder is empty by then.
            Console.WriteLine("FtpDeleteFile: " + ftp.FtpDeleteFile(folder + fileName));
            Console.WriteLine("FtpRemoveDirectory: " + ftp.FtpRemoveDirectory("/" + args[4]));
            return 0;
        }
    }
}
