using System;
using System.IO;
using System.Reflection;

[assembly: EVDEVAN.Core.AssemblyCompanyPathName("JALLALIO Worldwide")]

namespace EVDEVAN.Core
{
	/// <summary>
	/// A helper class that gets information about a component from its Assembly.
	/// </summary>
	internal class AssemblyInfo
	{
		private Assembly m_Assembly;
		private string m_CompanyName;
		private string m_CompanyPathName;
		private string m_ProductName;
		private string copy_right;
		private Version m_ProductVersion;
		private string short_copy_right;
		public AssemblyInfo() : this(typeof(EVDEVAN.Core.AssemblyInfo))
		{
		}

		/// <summary>
		/// Create a new instance for the module defining the specified type.
		/// </summary>
		/// <param name="type">A type in the module.</param>
		public AssemblyInfo(Type type) : this(type.Assembly)
		{
		}

		/// <summary>
		/// Create a new instance using the specified Assembly.
		/// </summary>
		/// <param name="assembly">The assembly containing version information.</param>
		public AssemblyInfo(Assembly assembly)
		{
			m_Assembly = assembly;
		}

		/// <summary>
		/// The name of the company that produced this component.
		/// </summary>
		/// <value>The company name.</value>
		public string CompanyName
		{
			get
			{
				if (m_CompanyName == null)
				{
					object[] attributes = m_Assembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
					if (attributes != null && attributes.Length > 0)
					{
						m_CompanyName = ((AssemblyCompanyAttribute)attributes[0]).Company;
					}
					else
					{
						m_CompanyName = "";
					}
				}
				return m_CompanyName;
			}
		}

		/// <summary>
		/// The name of the company path that produced this component.
		/// </summary>
		/// <value>The company path name.</value>
		public string CompanyPath
		{
			get
			{
				if (m_CompanyPathName == null)
				{
					object[] attributes = m_Assembly.GetCustomAttributes(typeof(EVDEVAN.Core.AssemblyCompanyPathNameAttribute), false);
					if (attributes != null && attributes.Length > 0)
					{
						m_CompanyPathName = ((EVDEVAN.Core.AssemblyCompanyPathNameAttribute)attributes[0]).PathName;
					}
					else
					{
						m_CompanyPathName = "";
					}
				}
				return m_CompanyPathName;
			}
		}
		/// <summary>
		/// The copyright from the Assembly.
		/// </summary>
		/// <value>The copyright.</value>
		public string Copyright
		{
			get
			{
				if (copy_right == null)
				{
					object[] attributes = m_Assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
					if (attributes != null && attributes.Length > 0)
					{
						copy_right = ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
					}
					else
					{
						copy_right = "";
					}
				}
				return copy_right;
			}
		}

		/// <summary>
		/// The name of the product that this component is a part of.
		/// </summary>
		/// <value>The name of the product.</value>
		public string ProductName
		{
			get
			{
				if (m_ProductName == null)
				{
					object[] attributes = m_Assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
					if (attributes != null && attributes.Length > 0)
					{
						m_ProductName = ((AssemblyProductAttribute)attributes[0]).Product;
					}
					else
					{
						m_ProductName = "";
					}
				}
				return m_ProductName;
			}
		}

		/// <summary>
		/// The product version from the Assembly.
		/// </summary>
		/// <value>The product version</value>
		public Version ProductVersion
		{
			get
			{
				if (m_ProductVersion == null)
				{
					m_ProductVersion = m_Assembly.GetName().Version;
				}
				return m_ProductVersion;
			}
		}

		/// <summary>
		/// The short copyright from the Assembly.
		/// </summary>
		/// <value>The copyright.</value>
		public string ShortCopyright
		{
			get
			{
				if (short_copy_right == null)
				{
					object[] attributes = m_Assembly.GetCustomAttributes(typeof(EVDEVAN.Core.AssemblyShortCopyrightAttribute), false);
					if (attributes != null && attributes.Length > 0)
					{
						short_copy_right = ((EVDEVAN.Core.AssemblyShortCopyrightAttribute)attributes[0]).ShortCopyright;
					}
					else
					{
						short_copy_right = "";
					}
				}
				return short_copy_right;
			}
		}

		/// <summary>
		/// The build date and time calculated from the assemblies build file.
		/// </summary>
		/// <value>The build date and time</value>
		public DateTime BuildDateTime
		{
			get
			{
				return (File.GetLastWriteTime(m_Assembly.Location));
			}
		}
	}
}
