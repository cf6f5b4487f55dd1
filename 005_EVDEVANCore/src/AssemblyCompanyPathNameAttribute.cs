using System;

namespace EVDEVAN.Core
{

    /// <summary>
    /// Generic class to store a company path name
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class AssemblyCompanyPathNameAttribute : Attribute
    {

        private string path_name;

        /// <summary>
        /// Generic Constructor for AssemblyCompanyPathNameAttribute
        /// </summary>
        /// <param name="the_path_name"></param>
        public AssemblyCompanyPathNameAttribute(string the_path_name)
        {
            // Holds the value given in the assembly-level attribute; AssemblyInfo.CompanyPath
            // reads it back, or returns an empty string when the attribute is absent.
            this.path_name = the_path_name;
        }

        ///<summary>
        ///This property gets the value of the path name as a string
        ///</summary>
        ///
        public string PathName
        {
            get
            {
                return this.path_name;
            }
        }
    } // end of class AssemblyCompanyPathNameAttribute
} // end of namespace EVDEVAN.Core
