using System;
using System.IO;
using log4net.Config;

namespace EVDEVAN.Core.Log4Net
{
    public static class ConfigurationManager
    {
        /// <summary>
        /// Configures log4net from the log4net section of the application's configuration file;
        /// watch: reconfigure whenever the file changes.
        /// </summary>
        public static void ConfigureFromApplicationConfigFile(bool watch)
        {
            FileInfo config_file = new FileInfo(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            if (watch)
                XmlConfigurator.ConfigureAndWatch(config_file);
            else
                XmlConfigurator.Configure(config_file);
        }
    }
}
