/*
 * Declares an abstract FTP client. Server, user name, password, passive mode and current directory
 * are plain get/set properties. Events report transfer progress and each listed entry. Each
 * operation is an abstract method that takes a server path or URL and returns a string result,
 * except the file size query, which returns a number. The constructor calls FtpHelperMethod, so a
 * subclass's override runs before that subclass's own constructor body.
 */
using System.Collections.Generic;

namespace VelriLin
{
    public abstract class FtpClass
    {
        /// <summary>
        /// ListDirectories replaces this with a new dictionary on each call, mapping directory name
        /// to its date text.
        /// </summary>
        public Dictionary<string, string> listDirectoryCollection;
        /// <summary>
        /// listFiles replaces this with a new dictionary on each call, mapping file name to its
        /// size in whole kilobytes.
        /// </summary>
        public Dictionary<string, string> listFileCollection;

        /// <summary>
        /// These are virtual so a subclass can redeclare them; handlers get the total and the
        /// remaining byte counts.
        /// </summary>
        public virtual event DisplayDownloadDelegate downloadFile;
        public virtual event DisplayUploadDelegate uploadFile;

        /// <summary>
        /// Raised once per entry as a listing is read.
        /// </summary>
        public virtual event CollectFilesDelegate displayCollectFiles;
        public virtual event CollectDirectoryDelegate displayCollectDirectory;


        private bool ftpModePassive;
        private string currentDirectory;
        private string ftpServer;
        private string ftpUserName;
        private string ftpPassword;

        public bool FtpModeUsePassive
        {
            get { return ftpModePassive; }
            set { ftpModePassive = value; }
        }

        public string CurrentDirectory
        {
            get { return currentDirectory; }
            set { currentDirectory = value; }
        }

        public string FtpServer
        {
            get { return ftpServer; }
            set { ftpServer = value; }
        }

        public string FtpUserName
        {
            get { return ftpUserName; }
            set { ftpUserName = value; }
        }

        public string FtpPassword
        {
            get { return ftpPassword; }
            set { ftpPassword = value; }
        }

        public FtpClass()
        {
            // A virtual call from the base constructor, so the subclass override must not rely on
            // its own constructor having run.
            FtpHelperMethod();
        }

        public abstract void FtpHelperMethod();

        public abstract string FtpMakeDirectory(string serverUri);

        public abstract string FtpRemoveDirectory(string serverUri);

        public abstract string FtpDeleteFile(string serverUri);

        public abstract string FtpFileUpload(string fileName, string url);

        public abstract long FtpFileSize(string url);

        public abstract string FtpFileDownload(string fileUrl, string downloadPath);

        public abstract string removeWhiteSpaces(string processString);


        public abstract string[] resolveFiles(string files);

        public abstract string listFiles(string url);
    }
}
