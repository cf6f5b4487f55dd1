/*
 * Holds one server, instance and version found while browsing for SQL servers. A null instance or
 * version becomes an empty string, so building strings from them never meets a null. Instances
 * sort by a case-insensitive comparison of a combined key and display as "server" or
 * "server/instance".
 */
namespace EVDEVAN.Core.WPF {
	using System;
    using System.Diagnostics.CodeAnalysis;

    [SuppressMessage("Microsoft.Usage", "CA2231:OverloadOperatorEqualsOnOverridingValueTypeEquals")]
	public class SQLBrosweInstance : IComparable<SQLBrosweInstance> {
	    private string sqlbi_instance;
        private string sqlbi_server;
	    private string sqlbi_version;

        public string Instance { get { return this.sqlbi_instance; } }
        public string Server { get { return this.sqlbi_server; } }
	    public string Version { get { return this.sqlbi_version; } }

        #region Constructors
        /// <summary>
        /// Server is stored exactly as given and may be null. Only instance and version are
        /// replaced with "" when they are null.
        /// </summary>
        public SQLBrosweInstance( string server, string instance, string version) {
            this.sqlbi_server = server;
            if ( instance == null) {
                this.sqlbi_instance = "";
            }
            else {
                this.sqlbi_instance = instance;
            }
            if ( version == null) {
                this.sqlbi_version = "";
            }
            else {
                this.sqlbi_version = version;
            }
        }
        #endregion

        #region Methods
        public int CompareTo( SQLBrosweInstance other) {
            // Example: server "DB1", instance "SQLEXPRESS" and version "10.0" give the key
            // "DB1/SQLEXPRESS 10.0". An empty instance still keeps the slash, giving "DB1/ 10.0".
            string thisvalue = this.Server + "/" + this.Instance + " " + this.Version;
            string othervalue = other.Server + "/" + other.Instance + " " + other.Version;
            // The third argument true makes the comparison ignore case, so "db1" and "DB1" compare
            // as equal.
            return String.Compare( thisvalue, othervalue, true);
        }

        /// <summary>
        /// Generate a string value representation of an instance.
        /// </summary>
        /// <returns>A string formatted to include server name and instance.</returns>
        public override string ToString() {
            // An empty instance shows the bare server name, for example "DB1" rather than "DB1/".
            if ( string.IsNullOrEmpty( this.Instance)) {
                return this.Server;
            }
            else {
                return this.Server + "/" + this.Instance;
            }
        }

        #endregion
    }

}
