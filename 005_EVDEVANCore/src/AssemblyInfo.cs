using System.Reflection;
using System.IO;
using System;

[assembly: EVDEVAN.Core.AssemblyCompanyPathName("JALLALIO Worldwide")]

namespace EVDEVAN.Core
{
	internal class AssemblyInfo
	{
		public AssemblyInfo () : this(typeof(AssemblyInfo)) { }

		public AssemblyInfo (Type type) : this(type.Assembly) { }
		
		private string m_CompanyPathName;
		public AssemblyInfo (Assembly assembly)
		{
			m_Assembly = assembly;
		}
		#region Properties

		public string CompanyName
		{
			get
			{
				if (m_CompanyName == null) {
					object[] attributes = m_Assembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
					if (attributes != null && attributes.Length > 0) {
						m_CompanyName = ((AssemblyCompanyAttribute)attributes[0]).Company;
						// If it's none of the company is listed (empty) still, then call it non-existent
					} else {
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
					object[] attributes = m_Assembly.GetCustomAttributes(typeof(AssemblyCompanyPathNameAttribute), false);
					if (attributes != null && attributes.Length > 0)
					{
						m_CompanyPathName = ((AssemblyCompanyPathNameAttribute)attributes[0]).PathName;
						// If it's none of the company is lideted (empty) then call it non-existent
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
				if (copy_right == null) {
					object[] attributes = m_Assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
					if (attributes != null && attributes.Length > 0) {
						copy_right = ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
						// If it's none of the copyright is lideted (empty) then call it non-existent
					} else {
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
				if (m_ProductName == null) {
					object[] attributes = m_Assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
					if (attributes != null && attributes.Length > 0) {
						m_ProductName = ((AssemblyProductAttribute)attributes[0]).Product;
						// If it's none of the product is lideted (empty) then call it non-existent
					} else {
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
				if (m_ProductVersion == null) {
					m_ProductVersion = m_Assembly.GetName().Version;
				}
				return m_ProductVersion;
			}
		}

		public string ShortCopyright
		{
			get
			{
				if (short_copy_right == null) {
					object[] attributes = m_Assembly.GetCustomAttributes(typeof(AssemblyShortCopyrightAttribute), false);
					if (attributes != null && attributes.Length > 0) {
						short_copy_right = ((AssemblyShortCopyrightAttribute)attributes[0]).ShortCopyright;
						// If it's none of the short copyright is lideted (empty) then call it non-existent
					} else {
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
				return File.GetLastWriteTime(m_Assembly.Location);
			}
		}
		#endregion

		#region Private members

		/// <summary>
		/// the assembly from which we get all the version, copyright, etc information
		/// </summary>
		private Assembly m_Assembly;


		/// <summary>
		/// The name of the company that buil the assembly somehow.
		/// </summary>
		private string m_CompanyName;


		/// <summary>
		/// The official product name that the assembly was built as.
		/// </summary>
		private string m_ProductName;


		private string copy_right;
		/// <summary>
		/// The version of the product that the assembly is a part of.
		/// </summary>
		private Version m_ProductVersion;


		private string short_copy_right;
		#endregion

	}
}
