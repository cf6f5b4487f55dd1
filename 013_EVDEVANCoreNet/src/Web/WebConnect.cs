using System;
using System.IO;
using System.Net;

namespace EVDEVAN.Core.Net.Web
{
	/// <summary>
	/// Fetches files over HTTP from one base address into a local folder.
	/// </summary>
	public class WebConnect
	{
		private string wc_uri_base;
		private string wc_destination_path = "";

		public WebConnect(string uriBase)
		{
			wc_uri_base = uriBase.EndsWith("/") ? uriBase : uriBase + "/";
		}

		public WebConnect(Uri uriBase) : this(uriBase.AbsoluteUri)
		{
		}

		/// <summary>
		/// The base address, always ending with '/'.
		/// </summary>
		public string UriBase
		{
			get { return wc_uri_base; }
		}

		public string DestinationPath
		{
			get { return wc_destination_path; }
			set { wc_destination_path = value; }
		}

		/// <summary>
		/// Fetches UriBase + remoteFile into DestinationPath/localFile; any failure throws.
		/// </summary>
		public void HttpGetFile(string remoteFile, string localFile)
		{
			using (WebClient client = new WebClient())
			{
				client.DownloadFile(wc_uri_base + remoteFile, Path.Combine(wc_destination_path, localFile));
			}
		}
	}
}
