using System;
using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: EVDEVAN.Core.AssemblyCompanyPathName("JALLALIO Worldwide")]

namespace EVDEVAN.Core
{
	internal class AssemblyInfo
	{
		private Assembly m_Assembly;

		private string m_CompanyName = null;

		private string m_CompanyPathName;

		private string m_ProductName = null;

		public string CompanyName
		{
			get
			{
				if (m_CompanyName is null)
				{
					object[] customAttributes = m_Assembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
					if (!(customAttributes is null) && customAttributes.Length > 0)
					{
						m_CompanyName = ((AssemblyCompanyAttribute)customAttributes[0]).Company;
					}
					else
					{
						m_CompanyName = "";
					}
				}
				return m_CompanyName;
			}
		}

		public string CompanyPath
		{
			get
			{
				if (m_CompanyPathName is null)
				{
					object[] customAttributes = m_Assembly.GetCustomAttributes(typeof(AssemblyCompanyPathNameAttribute), false);
					if (!(customAttributes is null) && customAttributes.Length > 0)
					{
						m_CompanyPathName = ((AssemblyCompanyPathNameAttribute)customAttributes[0]).PathName;
					}
					else
					{
						m_CompanyPathName = "";
					}
				}
				return m_CompanyPathName;
			}
		}

		private string copy_right;

		public string Copyright
		{
			get
			{
				if (copy_right is null)
				{
					object[] customAttributes = m_Assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
					if (!(customAttributes is null) && customAttributes.Length > 0)
					{
						copy_right = ((AssemblyCopyrightAttribute)customAttributes[0]).Copyright;
					}
					else
					{
						copy_right = "";
					}
				}
				return copy_right;
			}
		}

		public string ProductName
		{
			get
			{
				if (m_ProductName is null)
				{
					object[] customAttributes = m_Assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
					if (!(customAttributes is null) && customAttributes.Length > 0)
					{
						m_ProductName = ((AssemblyProductAttribute)customAttributes[0]).Product;
					}
					else
					{
						m_ProductName = "";
					}
				}
				return m_ProductName;
			}
		}

		private Version m_ProductVersion = null;

		public Version ProductVersion
		{
			get
			{
				if (m_ProductVersion is null)
				{
					m_ProductVersion = m_Assembly.GetName().Version;
				}
				return m_ProductVersion;
			}
		}

		private string short_copy_right;

		public string ShortCopyright
		{
			get
			{
				if (short_copy_right is null)
				{
					object[] customAttributes = m_Assembly.GetCustomAttributes(typeof(AssemblyShortCopyrightAttribute), false);
					if (!(customAttributes is null) && customAttributes.Length > 0)
					{
						short_copy_right = ((AssemblyShortCopyrightAttribute)customAttributes[0]).ShortCopyright;
					}
					else
					{
						short_copy_right = "";
					}
				}
				return short_copy_right;
			}
		}

		public DateTime BuildDateTime
		{
			get
			{
				return System.IO.File.GetLastWriteTime(this.m_Assembly.Location);
			}
		}

		public AssemblyInfo() : this(typeof(AssemblyInfo))
		{
		}

		public AssemblyInfo(Type type) : this(type.Assembly)
		{
		}

		public AssemblyInfo(Assembly assembly)
		{
			m_Assembly = assembly;
		}
	}
}
