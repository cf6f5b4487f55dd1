// Stand-in for ClickOnce's System.Deployment (Mono's is empty): only the members the NetLoader
// calls. A deployment is "network deployed" when NETLOADER_ACTIVATION_URI holds the activation
// URL (the launch page's link, with its query); NETLOADER_DATA_DIRECTORY names the data folder.
using System;

namespace System.Deployment.Application
{
    public class ApplicationDeployment
    {
        private readonly Uri ad_activation_uri;
        private readonly string ad_data_directory;

        private ApplicationDeployment(Uri activationUri, string dataDirectory)
        {
            ad_activation_uri = activationUri;
            ad_data_directory = dataDirectory;
        }

        public static bool IsNetworkDeployed
        {
            get { return !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("NETLOADER_ACTIVATION_URI")); }
        }

        /// <summary>
        /// The deployment the program was started from; throws when it was not started from the web.
        /// </summary>
        public static ApplicationDeployment CurrentDeployment
        {
            get
            {
                if (!IsNetworkDeployed)
                    throw new InvalidOperationException("Application identity is not set: the program was not started from a web page");
                return new ApplicationDeployment(
                    new Uri(Environment.GetEnvironmentVariable("NETLOADER_ACTIVATION_URI")),
                    Environment.GetEnvironmentVariable("NETLOADER_DATA_DIRECTORY") ?? Environment.CurrentDirectory);
            }
        }

        public Uri ActivationUri
        {
            get { return ad_activation_uri; }
        }

        public string DataDirectory
        {
            get { return ad_data_directory; }
        }
    }
}
