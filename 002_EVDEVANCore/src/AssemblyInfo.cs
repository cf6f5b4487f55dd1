using System;
using System.Reflection;


/// <summary>
/// Class to get and set information within the assembly.  This includes the copyright notice, the version, and the description information.
/// </summary>
class AssemblyInfo
{
	/// <summary>The DLL to be examined.</summary>
	Assembly m_Assembly;
	/// <summary>The company name that will be displayed.</summary>
	String m_CompanyName;
	/// <summary>The product name that will be displayed.</summary>
	String m_ProductName;
	/// <summary>The copyright notice contained within the assembly.</summary>
	String copy_right;
	/// <summary>The company's registry path name.</summary>
	string m_CompanyPathName;
	/// <summary>The version information in the assembly.</summary>
	Version m_ProductVersion;

	///<summary>This member function is shared among all the constructors to set the initial values.</summary>
	///<param name="assembly">The assembly description to be examined.</param>
	void ConstructIt(Assembly assembly)
	{
		m_Assembly = assembly;
		m_CompanyName = null;
		m_ProductName = null;
		copy_right = null;
		m_CompanyPathName = null;
		m_ProductVersion  = null;
	} // end of ConstructIt;
	/// <summary>General constructor for the AssemblyInfo class that uses the default assembly.</summary>
	public AssemblyInfo()
	{
		ConstructIt(typeof(AssemblyInfo).Assembly);
	} // end of AssemblyInfo constructor


	/// <summary>
	/// Overridden constructor that allows a type to be specificed.
	/// </summary>
	/// <param name="type">The type of the assembly to be examined.</param>
	public AssemblyInfo(Type type)
	{
		ConstructIt(type.Assembly);
	} // end AssemblyInfo construct that takes a type.



	/// <summary>
	/// Overridden constructor that allows a particular assembly name to be examined.
	/// </summary>
	/// <param name="assembly">The assembly containing the manifest to examine.</param>
	public AssemblyInfo(Assembly assembly)
	{
		ConstructIt(assembly);
	} // end AssemblyInfo construct that takes an assembly.



	/// <summary>
	/// The CompanyName in the assembly.
	/// </summary>
	public string CompanyName
	{
		get 
		{
			if (m_CompanyName == null)
			{
				Object[] attr = m_Assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyCompanyAttribute), false);
				if (attr != null && attr.Length > 0)
				{
					m_CompanyName = ((AssemblyCompanyAttribute)attr[0]).Company;
				}
				else
				{
					m_CompanyName = "";
				}
			}
			return m_CompanyName;
		}
	} // end of CompanyName property



	/// <summary>
	/// Gets the registry path within HKLM for the company.
	/// </summary>
	public string CompanyPath
	{
		get
		{
			if (m_CompanyPathName == null)
			{
				Object[] attr = m_Assembly.GetCustomAttributes(typeof(EVDEVAN.Core.AssemblyCompanyPathNameAttribute), false);
				if (attr != null && attr.Length > 0)
				{
					m_CompanyPathName = ((EVDEVAN.Core.AssemblyCompanyPathNameAttribute)attr[0]).PathName;
				}
				else
				{
					m_CompanyPathName = "";
				}
			}
			return m_CompanyPathName;
		} // end of get CompanyPath
	} // end of CompanyPath property



	/// <summary>
	/// The copyright in the assembly.
	/// </summary>
	public string Copyright
	{
		get 
		{
			if (this.copy_right == null)
			{
				Object[] attr = m_Assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyCopyrightAttribute), false);
				if (attr != null && attr.Length > 0)
				{
					this.copy_right = ((AssemblyCopyrightAttribute)attr[0]).Copyright;
				}
				else
				{
					this.copy_right = "";
				}
			}
			return this.copy_right;
		}
	} // end of Copyright property



	/// <summary>
	/// The ProductName in the assembly.
	/// </summary>
	public string ProductName
	{
		get 
		{
			if (m_ProductName == null)
			{
				Object[] attr = m_Assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyProductAttribute), false);
				if (attr != null && attr.Length > 0)
				{
					m_ProductName = ((AssemblyProductAttribute)attr[0]).Product;
				}
				else
				{
					m_ProductName = "";
				}
			}
			return m_ProductName;
		}
	} // end of ProductName property



	/// <summary>
	/// The Version in the assembly.
	/// </summary>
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
	} // end of ProductVersion property
} // end of class AssemblyInfo
