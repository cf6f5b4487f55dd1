using System;
using System.IO;
using System.Reflection;

namespace EVDEVAN.Core
{
    /// <summary>
    /// Where a product keeps its data, and what its assembly says of it.
    /// </summary>
    public class EnvironmentHelper
    {
        private readonly AssemblyInfo eh_assembly_info;

        /// <summary>
        /// Describes the program's entry assembly.
        /// </summary>
        public EnvironmentHelper() : this(Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly())
        {
        }

        public EnvironmentHelper(Assembly assembly)
        {
            eh_assembly_info = new AssemblyInfo(assembly);
        }

        /// <summary>
        /// The machine-wide data folder of the company, ending with a separator.
        /// </summary>
        public static string CommonApplicationDataPath
        {
            get
            {
                return ReturnAsPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), new AssemblyInfo().CompanyPath));
            }
        }

        public string CommonProductDataPath
        {
            get { return CommonApplicationDataPath + ProductName; }
        }

        public string ProductName
        {
            get { return eh_assembly_info.ProductName; }
        }

        public Version ProductVersion
        {
            get { return eh_assembly_info.ProductVersion; }
        }

        public string ShortCopyright
        {
            get { return eh_assembly_info.ShortCopyright; }
        }

        /// <summary>
        /// The folder name with a separator at its end, so that a file name can be appended.
        /// </summary>
        public static string ReturnAsPath(string folder)
        {
            if (folder.EndsWith(Path.DirectorySeparatorChar.ToString()) || folder.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                return folder;
            return folder + Path.DirectorySeparatorChar;
        }
    }
}
