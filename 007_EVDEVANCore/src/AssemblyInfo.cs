using System;
using System.Reflection;
using System.Resources;

[assembly: EVDEVAN.Core.AssemblyCompanyPathName("JALLALIO Worldwide")]

namespace EVDEVAN.Core
{
	internal class AssemblyInfo
	{
		private Assembly m_Assembly;
		private string m_CompanyName;
		private string m_CompanyPathName;
		private string m_ProductName;
		private string copy_right;
		private System.Version m_ProductVersion;
		private string short_copy_right;

		public AssemblyInfo() : this(typeof(AssemblyInfo))
		{
		}

		public AssemblyInfo(Type type) : this(type.Assembly)
		{
		}

		public AssemblyInfo(Assembly assembly)
		{
			this.m_Assembly = assembly;
		}

		public string CompanyName
		{
			get
			{
				if (this.m_CompanyName == null)
				{
					object[] customAttributes = this.m_Assembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
					if ((customAttributes != null) && (customAttributes.Length > 0))
					{
						this.m_CompanyName = ((AssemblyCompanyAttribute)customAttributes[0]).Company;
					}
					else
					{
						this.m_CompanyName = "";
					}
				}
				return this.m_CompanyName;
			}
		}

		public string CompanyPath
		{
			get
			{
				if (this.m_CompanyPathName == null)
				{
					object[] customAttributes = this.m_Assembly.GetCustomAttributes(typeof(AssemblyCompanyPathNameAttribute), false);
					if ((customAttributes != null) && (customAttributes.Length > 0))
					{
						this.m_CompanyPathName = ((AssemblyCompanyPathNameAttribute)customAttributes[0]).PathName;
					}
					else
					{
						this.m_CompanyPathName = "";
					}
				}
				return this.m_CompanyPathName;
			}
		}

		public string Copyright
		{
			get
			{
				if (this.copy_right == null)
				{
					object[] customAttributes = this.m_Assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
					if ((customAttributes != null) && (customAttributes.Length > 0))
					{
						this.copy_right = ((AssemblyCopyrightAttribute)customAttributes[0]).Copyright;
					}
					else
					{
						this.copy_right = "";
					}
				}
				return this.copy_right;
			}
		}

		public string ProductName
		{
			get
			{
				if (this.m_ProductName == null)
				{
					object[] customAttributes = this.m_Assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
					if ((customAttributes != null) && (customAttributes.Length > 0))
					{
						this.m_ProductName = ((AssemblyProductAttribute)customAttributes[0]).Product;
					}
					else
					{
						this.m_ProductName = "";
					}
				}
				return this.m_ProductName;
			}
		}

		public System.Version ProductVersion
		{
			get
			{
				if (this.m_ProductVersion == null)
				{
					this.m_ProductVersion = this.m_Assembly.GetName().Version;
				}
				return this.m_ProductVersion;
			}
		}

		public string ShortCopyright
		{
			get
			{
				if (this.short_copy_right == null)
				{
					object[] customAttributes = this.m_Assembly.GetCustomAttributes(typeof(AssemblyShortCopyrightAttribute), false);
					if ((customAttributes != null) && (customAttributes.Length > 0))
					{
						this.short_copy_right = ((AssemblyShortCopyrightAttribute)customAttributes[0]).ShortCopyright;
					}
					else
					{
						this.short_copy_right = "";
					}
				}
				return this.short_copy_right;
			}
		}

		public DateTime BuildDateTime
		{
			get
			{
				return System.IO.File.GetLastWriteTime(this.m_Assembly.Location);
			}
		}
	}
}
