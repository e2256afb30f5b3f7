/*
 * DownloadFile returns nothing, so any outcome reaches callers only through OnFileDownloaded.
 */
using System;

namespace XFDownloadManager
{
	public interface IDownloader
	{
		void DownloadFile(string url, string folder, string filename);
		event EventHandler<DownloadEventArgs> OnFileDownloaded;
	}
}
