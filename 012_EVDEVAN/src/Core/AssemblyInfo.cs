using System;


[assembly: EVDEVAN.Core.AssemblyCompanyPathName("JALLALIO Worldwide")]

namespace EVDEVAN.Core
{
	internal class AssemblyInfo
	{
		// summary:	Initializes a new instance of the EVDEVAN.Core.AssemblyInfo class.
		public AssemblyInfo()
			: this(typeof(AssemblyInfo))
		{
		}

		// summary:	Initializes a new instance of the EVDEVAN.Core.AssemblyInfo class.
		public AssemblyInfo(System.Type type)
			: this(type.Assembly) 
		{
		}

		// summary:	Initializes a new instance of the EVDEVAN.Core.AssemblyInfo class.
		public AssemblyInfo(System.Reflection.Assembly assembly) 
		{
			m_Assembly  = assembly;
		}

		public string CompanyName 
		{
			get 
			{
				if (m_CompanyName == null) 
				{
					object[] attributs = m_Assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyCompanyAttribute), false);
					if (attributs != null && attributs.Length > 0) 
					{
						m_CompanyName = ((System.Reflection.AssemblyCompanyAttribute)attributs[0]).Company;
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
				if (m_CompanyPathName == null) 
				{
					object[] attributs = m_Assembly.GetCustomAttributes(typeof(AssemblyCompanyPathNameAttribute), false);
					if (attributs != null && attributs.Length > 0) 
					{
						m_CompanyPathName = ((AssemblyCompanyPathNameAttribute)attributs[0]).PathName;
					}
					else 
					{
						m_CompanyPathName = "";
					}
				}
				return m_CompanyPathName;
			}
		}
 
		public string Copyright 
		{
			get 
			{
				if (copy_right == null) 
				{
					object[] attributs = m_Assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyCopyrightAttribute), false);
					if (attributs != null && attributs.Length > 0) 
					{
						copy_right = ((System.Reflection.AssemblyCopyrightAttribute)attributs[0]).Copyright;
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
				if (m_ProductName == null) 
				{
					object[] attributs = m_Assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyProductAttribute), false);
					if (attributs != null && attributs.Length > 0) 
					{
						m_ProductName = ((System.Reflection.AssemblyProductAttribute)attributs[0]).Product;
					}
					else 
					{
						m_ProductName = "";
					}
				}
				return m_ProductName;
			}
		}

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

		public string ShortCopyright 
		{
			get 
			{
				if (short_copy_right == null) 
				{
					object[] attributs = m_Assembly.GetCustomAttributes(typeof(AssemblyShortCopyrightAttribute), false);
					if (attributs != null && attributs.Length > 0) 
					{
						short_copy_right = ((AssemblyShortCopyrightAttribute)attributs[0]).ShortCopyright;
					}
					else 
					{
						short_copy_right = "";
					}
				}
				return short_copy_right;
			}
		}

		// summary:	The time and date at which the assembly that this class plays info for was linked.
		public DateTime BuildDateTime 
		{
			get 
			{
				return System.IO.File.GetLastWriteTime(m_Assembly.Location);
			}
		}

		private System.Reflection.Assembly	m_Assembly;
		private string						m_CompanyName;
		private string						m_CompanyPathName;
		private string						m_ProductName;
		private string						copy_right = null;
		private Version						m_ProductVersion;
		private string short_copy_right = null;
	}
}
