using System;

namespace CMUpdateCommon
{
	/// <summary>
	/// Main XML definition Version and user Message
	/// </summary>
	[Serializable]
	public class DownloadInfo
	{
		/// <summary>
		/// Version of uptio FW
		/// </summary>
		public UInt32 Version;
		/// <summary>
		/// Informational Message to User
		/// </summary>
		public string Message = string.Empty;

		public DownloadInfo()
		{
			// A new instance starts at Version 1, the same value UpdateTool.Version uses, so an
			// info.xml without a Version element passes CheckVersion.
			Version = 1;
			Message = string.Empty;
		}

		/// <summary>
		/// Message 
		/// </summary>
		/// <param name="v"></param>
		/// <param name="s"></param>
		public DownloadInfo(UInt32 v, string s)
		{
			Version = v;
			Message = s;
		}
	}
}
