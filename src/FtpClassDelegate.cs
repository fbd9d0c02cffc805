/*
 * Callback shapes for transfer progress (total and remaining bytes) and for each file or directory
 * read from a listing.
 */
namespace VelriLin
{
    public delegate void DisplayDownloadDelegate(long totalFileSize, long nowFileSize);
    public delegate void DisplayUploadDelegate(long totalFileSize, long nowFileSize);

    public delegate void CollectFilesDelegate(string fileName,string fileSizeKb, string dateCreation);
    public delegate void CollectDirectoryDelegate(string directoryName, string directoryDate);
}
