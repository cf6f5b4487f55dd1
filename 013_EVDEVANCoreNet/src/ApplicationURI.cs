using System;
using System.Windows.Forms;
using EVDEVAN.Core.Net.Web;

using EVDEVAN.Core.Forms;


namespace EVDEVAN.Core.Net
{
	/// <summary>
	/// Get remote application location for this object
	/// </summary>
	public class ApplicationURI
	{
		/// <summary>
		/// current URI
		/// </summary>
		private System.UriBuilder application_uri ;

		/// <summary>
		/// Current Uri
		/// </summary>
		private System.Uri uri ;

		/// <summary>
		/// Hosting application name
		/// </summary>
		private string application_name ;

		/// <summary>
		/// Local storage path
		/// </summary>
		private string local_storage_path ;

		/// <summary>
		/// True if deployed under http provider
		/// </summary>
		private bool invoked_from_web = true ;

		/// <summary>
		/// True if deployed from http provider
		/// </summary>
		public bool InvokedFromWeb
		{
			get { return invoked_from_web ; }
		}

		/// <summary>
		/// Get local storage path
		/// </summary>
		public string LocalStoragePath
		{
			get { return local_storage_path ; }
		}

		/// <summary>
		/// Constructor with local download location
		/// </summary>
		/// <param name="the_local_storage_path"></param>
		public ApplicationURI( string the_local_storage_path )
		{
			// This assumes a non-empty path, since an empty string throws IndexOutOfRange. The
			// stored path always ends with a separator, so a file name can be appended directly.
			if( the_local_storage_path[ the_local_storage_path.Length - 1 ] == System.IO.Path.DirectorySeparatorChar )
			{
				local_storage_path = the_local_storage_path ;
			}
			else
			{
				local_storage_path = the_local_storage_path + System.IO.Path.DirectorySeparatorChar ;
			}

			try
			{
				int sep_index = Application.ExecutablePath.LastIndexOf( System.IO.Path.DirectorySeparatorChar );
				// If there is no platform separator, '/' is tried for URL-style paths. With
				// neither found, sep_index becomes 0 and the whole path is treated as the file
				// name.
				if( sep_index == -1 )
					sep_index = Application.ExecutablePath.LastIndexOf( '/' );
				// Keeping the trailing separator in the base means "C:\app\x.exe" gives the base
				// "C:\app\" and the name "x.exe".
				++ sep_index ;
				uri = new Uri( Application.ExecutablePath.Remove(sep_index, Application.ExecutablePath.Length - sep_index ) );
				application_uri = new UriBuilder( Application.ExecutablePath.Remove(sep_index, Application.ExecutablePath.Length - sep_index ) ); 
				application_name = Application.ExecutablePath.Substring(sep_index);
				// invoked_from_web starts true and is cleared only for a file scheme. If parsing
				// fails, it stays true with a localhost base, and uri stays null.
				if( uri.Scheme == Uri.UriSchemeFile )
					invoked_from_web = false ;
			}
			catch( SystemException )
			{
				application_uri = new UriBuilder( "http://localhost/" );
			}
		}

		/// <summary>
		/// Get the path of a local file; this may entail copying it locally and
		/// returning a path name.
		/// </summary>
		/// <param name="file"></param>
		/// <param name="force_download"></param>
		/// <returns>null if the file could not be downloaded</returns>
		public string GetLocalPath(string file, bool force_download )
		{
			WebConnect web_connect ;
			string retv = null;
			if( InvokedFromWeb )
			{
				web_connect = new WebConnect( application_uri.Uri );
				web_connect.DestinationPath = local_storage_path ;
				try
				{
					// The file is downloaded into local_storage_path under the same name. On
					// failure the error is shown and null is returned.
					web_connect.HttpGetFile( file, file );
					retv = local_storage_path + file;
				}
				catch(Exception e )
				{
					ExceptionDisplay.Show( e ) ;
				}
			}
			else
			{
				retv = uri.LocalPath + file;
			}
			return retv;
		}

	}
}
