using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace JALLALIO.NetLoader {
	public partial class GUILoader : System.Windows.Forms.Form {
		private System.Deployment.Application.ApplicationDeployment guil_cd;
		private EVDEVAN.Core.Net.Web.WebConnect guil_application_wc;

		private string guil_application_data_directory;
		private string guil_application_code_directory;

		private bool guil_display_debug;

		private JALLALIO.NetLoader.Configuration.ConfigRoot guil_config_root;
		private JALLALIO.NetLoader.Download.Configuration.ConfigRoot guil_download_config_root;

		private Exception guil_last_exception;

		public GUILoader() {
			InitializeComponent();
		}

		//error display
		private void btn_ShowError_Click(object sender, EventArgs e) {
			EVDEVAN.Core.Forms.ExceptionDisplay ed = new EVDEVAN.Core.Forms.ExceptionDisplay();
			ed.Exception = guil_last_exception;
			ed.Show();
		}

		private bool DispatchApplication() {
			string strParameters;
			int j;

			try {
				if(guil_download_config_root.ParameterPassing.PassNameAsCommandLineParameter) {
					strParameters =
						"\"" +
						 guil_download_config_root.ParameterPassing.FilenamePrefix +
						guil_application_data_directory +
						"\\" +
						guil_download_config_root.ParameterPassing.Name +
						"\"";
				} else {
					strParameters = "";
				}
				if(guil_download_config_root.CommandLineParameter != null) {
					for(j = 0; j < guil_download_config_root.CommandLineParameter.Length; j++) {
						strParameters += " " + guil_download_config_root.CommandLineParameter[j].Name;
						if(!string.IsNullOrEmpty(guil_download_config_root.CommandLineParameter[j].Value)) {
							strParameters += ":" + guil_download_config_root.CommandLineParameter[j].Value;
						}
					}
				}

				System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo(
					guil_application_code_directory + "\\" + guil_download_config_root.ProcessStartModule,
					strParameters
				);

				if(guil_display_debug) {
					tb_ApplicationParameters.Text = strParameters;
				}
				
				//optional properties
				info.ErrorDialog = false;
				info.UseShellExecute = false;
				info.WorkingDirectory = guil_application_code_directory;

				System.Diagnostics.Process.Start(info);

				SetInformationMessage("Application has been started; You may close this screen");
			} catch(Exception ex) {
				SetErrorMessage("Application could not be started", ex);
				return false;
			}

			return true;
		} //DispatchApplication

		private bool DownloadApplicationConfiguration() {
			System.IO.Stream strm = null;
			System.Xml.Serialization.XmlSerializer objXMLSer;

			SetInformationMessage("Downloading application download configuration file");
			try {
				guil_application_wc = new EVDEVAN.Core.Net.Web.WebConnect(
					tb_ApplicationUri.Text//uri base
				);
				guil_application_wc.DestinationPath = guil_application_data_directory;
				
				tb_FootPrints.Text +=
					"Retrieving: " +
					"DownLoadConfiguration.xml" +
					" from " +
					guil_application_wc.UriBase +
					Environment.NewLine;
				guil_application_wc.HttpGetFile(
					"DownLoadConfiguration.xml"
					, "DownLoadConfiguration.xml"
				);
			} catch(Exception ex) {
				SetErrorMessage("Error downloading application download configuration file", ex);
				return false;
			}

			try {
				strm = File.Open(
					guil_application_data_directory + "\\DownLoadConfiguration.xml",
					FileMode.Open
				);
				objXMLSer = new System.Xml.Serialization.XmlSerializer(typeof(JALLALIO.NetLoader.Download.Configuration.ConfigRoot));
				guil_download_config_root =
					(JALLALIO.NetLoader.Download.Configuration.ConfigRoot)objXMLSer.Deserialize(strm);
				strm.Close();
				strm.Dispose();
			} catch(Exception ex) {
				if(strm != null) {
					strm.Close();
				}
				SetErrorMessage("Error processing application download configuration file", ex);
				return false;
			}
			return true;
		} //DownloadApplicationConfiguration

		private bool DownloadApplicationFiles() {
			int i;

			guil_application_wc.DestinationPath = guil_application_code_directory;
			try {
				for(i = 0; i < guil_download_config_root.Download.Length; i++) {
					EnsureInsideFolder(guil_application_code_directory, guil_download_config_root.Download[i]);
					tb_FootPrints.Text +=
						"Retrieving: " +
						guil_download_config_root.Download[i] +
						" from " + 
						guil_application_wc.UriBase +
						Environment.NewLine;
					guil_application_wc.HttpGetFile(guil_download_config_root.Download[i], guil_download_config_root.Download[i]);
				}

			} catch(Exception ex) {
				SetErrorMessage("Error downloading the application code files", ex);
				return false;
			}
			return true;
		} //DownloadApplicationFiles

		private bool DownloadLoaderConfiguration() {
			System.IO.Stream strm = null;
			System.Xml.Serialization.XmlSerializer objXMLSer;

			//determine the activation path unless we are offline
			if(System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed) {
				try {
					EVDEVAN.Core.Net.Web.WebConnect wc;
					string ActivationUri;
					ActivationUri =
						System.Deployment.Application.ApplicationDeployment.CurrentDeployment.ActivationUri.AbsoluteUri.Replace(
							System.Deployment.Application.ApplicationDeployment.CurrentDeployment.ActivationUri.Query,
							""
						);
					ActivationUri =
						ActivationUri.Remove(
							ActivationUri.LastIndexOf('/')
						);
					wc = new EVDEVAN.Core.Net.Web.WebConnect(
						ActivationUri//uri base
					);
					wc.DestinationPath = tb_LocalDataPath.Text;
					tb_FootPrints.Text += "Retrieving: " +
						"Configuration.xml" +
						Environment.NewLine;
					wc.HttpGetFile(
						"Configuration.xml"
						, "Configuration.xml"
					);
				} catch(Exception ex) {
					SetErrorMessage("Error downloading site configuration file", ex);
					return false;
				}
			}

			try {
				strm = File.Open(
					tb_LocalDataPath.Text + "\\Configuration.xml",
					FileMode.Open
				);
				objXMLSer = new System.Xml.Serialization.XmlSerializer(typeof(JALLALIO.NetLoader.Configuration.ConfigRoot));
				guil_config_root =
					(JALLALIO.NetLoader.Configuration.ConfigRoot)objXMLSer.Deserialize(strm);
				strm.Close();
				strm.Dispose();
			} catch(Exception ex) {
				if(strm != null) {
					strm.Close();
				}
				SetErrorMessage("Error processing loader configuration file",ex);
				return false;
			}

			foreach(JALLALIO.NetLoader.Configuration.Add_Type a in guil_config_root.add) {
				switch(a.key) {
					case "ContactEmail":
						lbl_ContactEmail.Text = a.value;
						lbl_ContactEmail.Visible = (lbl_ContactEmail.Text != "");
						break;
					case "ContactGeneralInfo":
						lbl_ContactGeneralInfo.Text = a.value;
						lbl_ContactGeneralInfo.Visible = (lbl_ContactGeneralInfo.Text != "");
						break;
					case "ContactPhone":
						lbl_ContactPhone.Text = a.value;
						lbl_ContactPhone.Visible = (lbl_ContactPhone.Text != "");
						break;
					case "GeneralInfo":
						tb_GeneralInfo.Text = a.value;
						tb_GeneralInfo.Visible = (tb_GeneralInfo.Text != "");
						break;
					case "DisplayDebug":
						if(string.Equals(a.value, "true", StringComparison.InvariantCultureIgnoreCase)) {
							SetDebugDisplay();
						}
						break;
				}
			}
			return true;
		} //private bool DownloadLoaderConfiguration() {

		private void GUILoader_Load(object sender, EventArgs e) {
			int i = -1;
			string uri_task;

			if(!SetupDisplay()) {
				return;
			}
			
			if(!DownloadLoaderConfiguration()) {
				return;
			}

			//validate that we are allowed to dispatch the task
			for(int j = 0; j < guil_config_root.ApplicationInformation.Length; j++) {
				if(guil_config_root.ApplicationInformation[j].Name == tb_ApplicationName.Text) {
					i = j;
					break;
				}
			}
			if(i == -1) {
				SetErrorMessage("Requested application (" + tb_ApplicationName.Text + ") was not found in configuration file", null);
				return;
			}

			if(!Directory.Exists(guil_application_code_directory)) {
				Directory.CreateDirectory(guil_application_code_directory);
			}
			if(!Directory.Exists(guil_application_data_directory)) {
				Directory.CreateDirectory(guil_application_data_directory);
			}

			//license validation mode
			if(!string.IsNullOrEmpty(guil_config_root.ApplicationInformation[i].LicenseFile)) {
				guil_application_wc = new EVDEVAN.Core.Net.Web.WebConnect(
					tb_BaseUri.Text//uri base
				);
				guil_application_wc.DestinationPath = guil_application_data_directory;

				tb_FootPrints.Text += "Retrieving license file: " + guil_config_root.ApplicationInformation[i].LicenseFile + Environment.NewLine;

				EVDEVAN.Licensing.Consumer.LicenseContainer lic_container;
				EVDEVAN.Licensing.Consumer.LicenseToken lic_token;
				try {
					EnsureInsideFolder(guil_application_data_directory, guil_config_root.ApplicationInformation[i].LicenseFile);
					guil_application_wc.HttpGetFile(
						guil_config_root.ApplicationInformation[i].LicenseFile
						, guil_config_root.ApplicationInformation[i].LicenseFile
					);
					lic_container = EVDEVAN.Licensing.Consumer.LicenseContainer.LoadSingle(
						EVDEVAN.Core.EnvironmentHelper.ReturnAsPath(guil_application_data_directory) +
						guil_config_root.ApplicationInformation[i].LicenseFile
					);
				} catch(Exception ex) {
					SetErrorMessage("Failure downloading deployment license file for application " + tb_ApplicationName.Text, ex);
					return;
				}

				try {
					lic_token = lic_container.AcquireLicense(
						Guid.NewGuid(),
						"AppDep",
						"",
						"1.00"
					);

					if(lic_token == null || lic_token.LicenseeString != guil_config_root.ApplicationInformation[i].Name) {
						SetErrorMessage("Invalid deployment license for application " + tb_ApplicationName.Text, new Exception("License validation failed"));
						return;
					}
				} catch(Exception ex) {
					SetErrorMessage("Invalid deployment license for application " + tb_ApplicationName.Text, ex);
					return;
				}
			} else {
				SetErrorMessage("Invalid deployment license for application " + tb_ApplicationName.Text, new Exception("Missing license filename"));
				return;
			}

			//determine the application url
			if(System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed) {
				if(guil_config_root.ApplicationInformation[i].UrlType.ItemElementName !=
					Configuration.ItemChoiceType.Relative) {
					tb_ApplicationUri.Text =
						guil_config_root.ApplicationInformation[i].UrlType.Item;
				} else {
					uri_task = guil_config_root.ApplicationInformation[i].UrlType.Item;
					if(uri_task.StartsWith("/")) {
						tb_ApplicationUri.Text = (
							new Uri(
								new Uri(tb_BaseUri.Text),
								uri_task
							)).ToString();
					} else {
						tb_ApplicationUri.Text =
							tb_BaseUri.Text +
							uri_task;
					}
				}
				if(!tb_ApplicationUri.Text.EndsWith("/")) {
					tb_ApplicationUri.Text += "/";
				}

				if(!DownloadApplicationConfiguration()) {
					return;
				}
				if(!DownloadApplicationFiles()) {
					return;
				}
				if(!RetrieveInstanceConfiguration()) {
					return;
				}
				if(!DispatchApplication()) {
					return;
				}

				if(!guil_display_debug) {
					System.Windows.Forms.Application.Exit();
				}
			} else {
				SetInformationMessage("Program may not be run locally. It must be started from a web page");
			}
		} //GUILoader_Load

		private bool RetrieveInstanceConfiguration() {
			const string ERROR_MESSAGE_START = "<WebPageErrorMessage";
			System.IO.StreamReader insrdr = null;
			System.IO.StreamWriter outs = null;

			System.Net.HttpWebRequest req;
			System.Net.HttpWebResponse resp;
			FileInfo fi_ini;

			string buf = "";
			int i;
			bool display_error_message = false;

			SetInformationMessage("Application downloaded; retrieving instance configuration");

			if(guil_download_config_root.ParameterPassing.Method != 
					Download.Configuration.ParameterPassingMethod_Type.NONE) {
				try {
					EnsureInsideFolder(guil_application_data_directory, guil_download_config_root.ParameterPassing.Name);
				} catch(Exception ex) {
					SetErrorMessage("Application instance configuration file name is invalid", ex);
					return false;
				}
				if(guil_download_config_root.ParameterPassing.Encoding == 
						Download.Configuration.ParameterEncoding_Type.XML) {
					fi_ini = new FileInfo(
						guil_application_data_directory + "\\" + 
						guil_download_config_root.ParameterPassing.Name
					);
				} else {
					fi_ini = new FileInfo(
						guil_application_data_directory + "\\ini.xml"
					);
				}
				
				req = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(
					tb_ApplicationUri.Text + tb_ParametersPage.Text
				);
				tb_FootPrints.Text +=
					"Retrieving: " +
					tb_ApplicationUri.Text +
					tb_ParametersPage.Text +
					Environment.NewLine;
				req.UseDefaultCredentials = true;
				req.AllowAutoRedirect = false;
				req.CachePolicy = new System.Net.Cache.RequestCachePolicy(
					System.Net.Cache.RequestCacheLevel.NoCacheNoStore
				);
				try {
					resp = (System.Net.HttpWebResponse)req.GetResponse();
				} catch(Exception ex) {
					SetErrorMessage("Could not download application instance configuration", ex);
					return false;
				}
				
				try {
					insrdr = new System.IO.StreamReader(resp.GetResponseStream());

					//-preprocess the input taking the root element 
					//XML header
					while(insrdr.Peek() != '<') {
						if(insrdr.Read() == -1) {
							throw new InvalidDataException("The page holds no XML");
						}
					}
					outs = new StreamWriter(fi_ini.Create());
					while(!buf.StartsWith("<ConfigRoot")) {
						buf = insrdr.ReadLine();
					}
					outs.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
					while(!buf.StartsWith("</ConfigRoot>")) {
						outs.WriteLine(buf);
						buf = insrdr.ReadLine();
						if(buf.TrimStart().StartsWith(ERROR_MESSAGE_START)) {
							display_error_message = true;
						}
					}
					//preprocess and cleanup the footer
					i = buf.IndexOf('>') + 1;
					if(i < buf.Length) {
						buf = buf.Remove(i);
					}
					outs.WriteLine(buf);
					outs.Close();
					outs.Dispose();
					insrdr.Close();
					insrdr.Dispose();

					insrdr = new StreamReader(fi_ini.OpenRead());
					tb_ReceivedXML.Text = insrdr.ReadToEnd();
					insrdr.Close();
					insrdr.Dispose();
				} catch(Exception ex) {
					if(outs != null) {
						outs.Close();
					}
					if(insrdr != null) {
						insrdr.Close();
					}
					SetErrorMessage("Could not preprocess application instance configuration", ex);
					return false;
				}

				if(display_error_message) {
					SetErrorMessage("See received XML for " + ERROR_MESSAGE_START + " ...", null);
					return false;
				}
				
				SetInformationMessage("Application instance configuration downloaded; converting");
				
				if(guil_download_config_root.ParameterPassing.Encoding !=
						Download.Configuration.ParameterEncoding_Type.XML) {
					try {
						EVDEVAN.Core.XmlINI.XmlINIHelper xini;
						xini = new EVDEVAN.Core.XmlINI.XmlINIHelper(true);
						insrdr = new StreamReader(fi_ini.OpenRead());
						xini.LoadXml(insrdr);
						xini.ToIni(
							guil_application_data_directory + "\\" +
							guil_download_config_root.ParameterPassing.Name
						);
						if(guil_display_debug) {
							insrdr.Close();
							insrdr.Dispose();
							insrdr = new StreamReader(guil_application_data_directory + "\\" +
										guil_download_config_root.ParameterPassing.Name);
							tb_GeneratedINI.Text = insrdr.ReadToEnd();
						}
					} catch(Exception ex) {
						SetErrorMessage("Application instance configuration is in a invalid format", ex);
						return false;
					} finally {
						insrdr.Close();
						insrdr.Dispose();
					}
				}
			}
			SetInformationMessage("Application instance configuration converted");
			return true;
		} //RetrieveInstanceConfiguration

		private static void EnsureInsideFolder(string baseFolder, string name) {
			string root = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string full = Path.GetFullPath(Path.Combine(root, name));
			if(!full.StartsWith(root, StringComparison.OrdinalIgnoreCase)) {
				throw new InvalidDataException("File name '" + name + "' lies outside folder " + baseFolder);
			}
		}

		private void SetErrorMessage(string message, System.Exception ex) {
			//http://www.codeguru.com/csharp/csharp/cs_controls/statusbar/article.php/c8265/Give-Your-StatusBar-Some-Color.htm
			this.lbl_Status.BackColor =
				System.Drawing.SystemColors.Highlight;
			this.lbl_Status.ForeColor =
				System.Drawing.SystemColors.HighlightText;

			if(ex == null) {
				lbl_Status.Text = message;
			} else {
				guil_last_exception = ex;
				lbl_Status.Text = message + " - Click Error button for more info";
				this.btn_ShowError.Visible = true;
			}
			this.lbl_Status.Invalidate();
			this.Refresh();

			if(guil_display_debug &&
					ex != null) {
				System.Windows.Forms.MessageBox.Show(ex.StackTrace, ex.Message);
			}

			SetDebugDisplay();
		}

		private void SetDebugDisplay() {
			guil_display_debug = true;

			lbl_ApplicationUri.Visible = true;
			lbl_ApplicationName.Visible = true;
			lbl_LocalCodePath.Visible = true;
			lbl_LocalDataPath.Visible = true;
			lbl_BaseUri.Visible = true;
			lbl_ApplicationParameters.Visible = true;
			lbl_ParametersPage.Visible = true;
			lbl_ReceivedXML.Visible = true;

			tb_ApplicationUri.Visible = true;
			tb_LocalCodePath.Visible = true;
			tb_LocalDataPath.Visible = true;
			tb_BaseUri.Visible = true;
			tb_ApplicationName.Visible = true;
			tb_ReceivedXML.Visible = true;
			tb_GeneratedINI.Visible = true;
			tb_FootPrints.Visible = true;
			tb_ApplicationParameters.Visible = true;
			tb_ParametersPage.Visible = true;
		} //SetDebugDisplay

		private void SetInformationMessage(string message){
			//http://www.codeguru.com/csharp/csharp/cs_controls/statusbar/article.php/c8265/Give-Your-StatusBar-Some-Color.htm
			this.lbl_Status.BackColor =
				System.Drawing.SystemColors.Info;
			this.lbl_Status.ForeColor =
				System.Drawing.SystemColors.InfoText;
			lbl_Status.Text = message;
			this.lbl_Status.Invalidate();
			this.Refresh();
		}

		private bool SetupDisplay() {
			string strUrl;
			string[] ary_str;

			try {
				this.tb_FootPrints.Text = "";
				this.tb_LocalCodePath.Text = System.IO.Directory.GetCurrentDirectory();

		
				if(System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed) {
					guil_cd = System.Deployment.Application.ApplicationDeployment.CurrentDeployment;
					ary_str = guil_cd.ActivationUri.Query.TrimStart(new char[] { '?' }).Split(new char[] { '&' });
					if(ary_str.Length < 2 ||
							ary_str[1] == "debug") {
						SetErrorMessage("Parameter page not passed from launch page", null);
						return false;
					} else {
						tb_ParametersPage.Text = ary_str[1];
					}
					
					//the 3rd parameter is for debugging
					strUrl = guil_cd.ActivationUri.AbsoluteUri;
					tb_BaseUri.Text = strUrl.Remove(strUrl.LastIndexOf('/')+1);
					tb_LocalDataPath.Text = guil_cd.DataDirectory;
				} else {
					//for testing without deploying
					tb_LocalDataPath.Text = tb_LocalCodePath.Text;
					ary_str = new string[] { "UTSeXpressNet" };
				}

				tb_ApplicationName.Text = ary_str[0];
				guil_application_code_directory =
					tb_LocalCodePath.Text + "\\" + tb_ApplicationName.Text;
				guil_application_data_directory =
					tb_LocalDataPath.Text + "\\" + tb_ApplicationName.Text;

				//3rd parameter of query string is for debugging
				if(ary_str.Length > 2 &&
						ary_str[2] == "debug") {
					SetDebugDisplay();
				}
			} catch(Exception ex) {
				System.Windows.Forms.MessageBox.Show("Serious error during program setup: " + ex.Message, "NetLoader - Please report this error");
				return false;
			}
			return true;
		}
	}
}
