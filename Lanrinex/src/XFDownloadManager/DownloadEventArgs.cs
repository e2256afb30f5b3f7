/*
 * Event arguments carrying one public flag, set by the constructor.
 */
using System;
namespace XFDownloadManager
{
public class DownloadEventArgs : EventArgs
{
public bool FileSaved;
public DownloadEventArgs(bool fileSaved)
{
FileSaved = fileSaved;
}
}
}
