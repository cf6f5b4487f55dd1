/*
 * A WPF group box that lets the user pick a SQL Server instance, either by typing a name or by
 * choosing from a list found by enumerating servers on the network, and hands out a
 * Windows-authentication connection to that instance. Browsing runs the enumerator on a worker
 * thread through a delegate's BeginInvoke. The callback collects the result or the exception and
 * raises a completion event on the UI thread, where the handler fills and enables the combo box.
 * Database existence checks follow the same pattern but report through a public event. Changing
 * the selected instance discards the cached connection, so the next access builds one for the new
 * server.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Documents;
using System.ComponentModel;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Runtime.Remoting.Messaging;

namespace EVDEVAN.Core.WPF
{
    public partial class SQLBrowser : GroupBox, INotifyPropertyChanged
    {
        // Connection string properties
        private SqlConnection sqlb_connection = null;
        private string sqlb_connection_string;
        /// <summary>
        /// The server or instance name placed into the connection string; it starts empty and
        /// changes only through SelectedServerInstance.
        /// </summary>
        private string sqlb_server_instance = "";
        private string sqlb_previous_server_instance = "";

        // Status flags
        private bool sqlb_browsing = false;

        // Event handlers
        public event DatabaseExistsCompletedEventHandler DatabaseExistsCompleted;
        /// <summary>
        /// Private and subscribed only by the constructor; it carries browse results back to the UI
        /// thread, where the controls can be touched.
        /// </summary>
        private event BrowseCompletedEventHandler BrowseCompleted;
        public event ErrorHandler Error;
        public event PropertyChangedEventHandler PropertyChanged;

        // Event handler delegates
        private delegate List<SQLBrosweInstance> BrowseDelegate();
        private delegate bool DatabaseExistsDelegate(string database);
        public delegate void DatabaseExistsCompletedEventHandler(object sender, SQLBrowseBoolEventArgs e);
        private delegate void BrowseCompletedEventHandler(object sender, SQLBrowseCompletedEventArgs e);
        public delegate void ErrorHandler(object sender, Exception ex);

        /// <summary>
        /// Built lazily from ConnectionString and cached until the selected instance changes; the
        /// connection is not opened here.
        /// </summary>
        public SqlConnection Connection
        {
            get
            {
                if (sqlb_connection == null)
                {
                    sqlb_connection = new SqlConnection(ConnectionString);
                }
                return sqlb_connection;
            }
        }

        public string ConnectionString
        {
            get
            {
                // For instance "DBHOST\SQLEXPRESS" this gives "Server=DBHOST\SQLEXPRESS;Integrated
                // Security=true", so the current Windows credentials are used.
                return "Server=" + sqlb_server_instance + ";Integrated Security=true";
            }
            private set
            {
                try
                {
                    // The connection is closed only if it is not already closed, and any exception
                    // from Close is swallowed so that replacing the connection cannot fail.
                    if ((sqlb_connection != null) && (sqlb_connection.State != ConnectionState.Closed))
                    {
                        sqlb_connection.Close();
                    }
                }
                catch (Exception)
                {
                }
                // Clearing the cached connection makes the next read of Connection build a new one
                // from the current instance.
                sqlb_connection = null;
                sqlb_connection_string = value;
            }
        }

        public string PreviousSelectedServerInstance
        {
            get
            {
                return sqlb_previous_server_instance;
            }
            set
            {
                sqlb_previous_server_instance = value;
            }
        }

        public string SelectedServerInstance
        {
            get
            {
                return sqlb_server_instance;
            }
            private set
            {
                sqlb_server_instance = value;
                // The assigned value is not what matters here: running the setter closes and drops
                // the connection that belongs to the old server.
                ConnectionString = null;
                FirePropertyChangedEvent("SelectedServerInstance");
            }
        }

        public SQLBrowser() : base()
        {
            InitializeComponent();
            // XAML bindings resolve against this control, and FirePropertyChangedEvent keeps the
            // bound SelectedServerInstance up to date.
            DataContext = this;

            BrowseCompleted += new BrowseCompletedEventHandler(SQLBrowser_BrowseCompleted);
        }
        private List<SQLBrosweInstance> Browse()
        {
            SqlDataSourceEnumerator lv_sdse = SqlDataSourceEnumerator.Instance;
            DataTable lv_table;
            List<SQLBrosweInstance> lv_instances = new List<SQLBrosweInstance>();

            // GetDataSources blocks while it queries the network, which is why Browse runs on a
            // worker thread; the table has ServerName, InstanceName and Version columns.
            lv_table = lv_sdse.GetDataSources();
            foreach (DataRow row in lv_table.Rows)
            {
                string lv_instance;
                // A missing or non-string InstanceName, as for a default instance, becomes an
                // empty string rather than null.
                if (row["InstanceName"] is string && !string.IsNullOrEmpty((string)row["InstanceName"]))
                {
                    lv_instance = (string)row["InstanceName"];
                }
                else lv_instance = "";

                string lv_version;
                if (row["Version"] is string && !string.IsNullOrEmpty((string)row["Version"]))
                {
                    lv_version = (string)row["Version"];
                }
                else lv_version = "";
                // ServerName is cast directly, so a non-string value throws; EndInvoke in the
                // callback rethrows that exception, and it ends up in the Error event.
                lv_instances.Add(new SQLBrosweInstance((string)row["ServerName"], lv_instance, lv_version));
            }
            // The list is sorted using the instance type's own ordering.
            lv_instances.Sort();

            return lv_instances;
        }

        /// <summary>
        /// Runs on a thread-pool thread once Browse returns or throws.
        /// </summary>
        private void BrowseAsyncCB(IAsyncResult ar)
        {
            SQLBrowseCompletedEventArgs ea = null;

            //Determine if an exception occurred. If so, serve it up on the event.
            try
            {
                //Now you can get the return value from the asynchronous method
                AsyncResult aresult = (AsyncResult)ar;
                BrowseDelegate caller = (BrowseDelegate)aresult.AsyncDelegate;
                // EndInvoke rethrows anything Browse threw, so the catch below captures
                // enumeration failures as well.
                List<SQLBrosweInstance> lv_instances = caller.EndInvoke(ar);


                //And then fire an exit event (make sure to marshal it back to the UI thread)
                ea = new SQLBrowseCompletedEventArgs(lv_instances, null, false, this);
            }
            catch (System.Exception lv_e)
            {
                ea = new SQLBrowseCompletedEventArgs(null, lv_e, false, this);
            }
            finally
            {
                // The finally block guarantees that a completion event is raised on success or
                // failure, so the browsing flag and the wait cursor are always reset.
                if (BrowseCompleted != null)
                {
                    // On the worker thread CheckAccess returns false, so the handler is queued
                    // onto the UI dispatcher because it touches controls.
                    if (CheckAccess() == true)
                    {
                        BrowseCompleted(this, ea);
                    }
                    else
                    {
                        Dispatcher.BeginInvoke(BrowseCompleted, this, ea);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a connection of its own, since it runs on a worker thread while the shared one
        /// may be replaced or used by another check; the finally block closes it even if GetSchema
        /// throws. The database counts as existing when the name restriction matches exactly one row.
        /// </summary>
        private bool DatabaseExists(string databaseName)
        {
            SqlConnection connection = new SqlConnection(ConnectionString);
            DataTable lv_dbs;
            try
            {
                connection.Open();
                lv_dbs = connection.GetSchema(SqlClientMetaDataCollectionNames.Databases, new string[] { databaseName });
            }
            finally
            {
                connection.Close();
            }
            return lv_dbs.Rows.Count == 1;
        }

        public void DatabaseExistsAsync(string database)
        {
            DatabaseExistsDelegate caller = new DatabaseExistsDelegate(DatabaseExists);
            // Returns at once. The answer arrives only through DatabaseExistsCompleted, so
            // subscribers must be attached before this is called.
            caller.BeginInvoke(database, new AsyncCallback(DatabaseExistsCB), this);
        }
        
        private void DatabaseExistsCB(IAsyncResult ar)
        {
            SQLBrowseBoolEventArgs ea = null;

            //Determine if an exception occurred. If so, serve it up on the event.
            try
            {
                //Now you can get the return value from the asynchronous method
                AsyncResult aresult = (AsyncResult)ar;
                DatabaseExistsDelegate caller = (DatabaseExistsDelegate)aresult.AsyncDelegate;
                // Failures to open the connection or read the schema are rethrown here. The catch
                // then reports false together with the exception, so subscribers must check the
                // error before trusting a false result.
                bool lv_exists = caller.EndInvoke(ar);

                //And then fire an exit event (make sure to marshal it back to the UI thread)
                ea = new SQLBrowseBoolEventArgs(lv_exists, null, false, this);
            }
            catch (System.Exception lv_e)
            {
                ea = new SQLBrowseBoolEventArgs(false, lv_e, false, this);
            }
            finally
            {
                if (DatabaseExistsCompleted != null)
                {
                    if (CheckAccess() == true)
                    {
                        DatabaseExistsCompleted(this, ea);
                    }
                    else
                    {
                        Dispatcher.BeginInvoke(DatabaseExistsCompleted, this, ea);
                    }
                }
            }
        }

        /// <summary>
        /// Exceptions thrown by handlers are swallowed only when they are invoked synchronously
        /// here; queued calls run later, outside this try block.
        /// </summary>
        private void FireErrorEvent(Exception ex)
        {
            try
            {
                if(Error != null)
                {
                    if (CheckAccess() == true)
                    {
                        Error(this, ex);
                    }
                    else
                    {
                        Dispatcher.BeginInvoke(Error, this, ex);
                    }
                }
            }
            catch(Exception)
            {
            }
        }

        private void FirePropertyChangedEvent(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        
        private void OnBrowseCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Disables the browse command while an enumeration is in flight, so browse calls
            // cannot overlap.
            e.CanExecute = !sqlb_browsing;
        }

        private void OnBrowseCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The combo box stays disabled until results arrive, which also makes
            // OnServerInstanceSelected ignore the selection changes caused by rebuilding the list.
            cb_ServerInstances.IsEnabled = false;

            BrowseDelegate caller = new BrowseDelegate(Browse);
            // The flag is set before the worker starts; SQLBrowser_BrowseCompleted clears it on
            // the UI thread.
            sqlb_browsing = true;
            Cursor = Cursors.Wait;
            caller.BeginInvoke(new AsyncCallback(BrowseAsyncCB), this);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            tb_EnteredInstance.Focus();
        }

        private void SQLBrowser_BrowseCompleted(object sender, SQLBrowseCompletedEventArgs e)
        {
            sqlb_browsing = false;
            Cursor = Cursors.Arrow;
            // An empty list without an error does nothing visible: the combo box stays disabled
            // and no error is raised.
            if (e.Error == null && e.Instances.Count > 0)
            {
                cb_ServerInstances.DataContext = e.Instances;
                // Reselects the current instance in the new list by comparing it
                // case-insensitively with each entry's ToString, so a typed "dbhost" matches an
                // entry that renders as "DBHOST".
                if (!string.IsNullOrEmpty(sqlb_server_instance))
                {
                    foreach (SQLBrosweInstance lv_instance in e.Instances)
                    {
                        if (sqlb_server_instance.Equals(lv_instance.ToString(), StringComparison.CurrentCultureIgnoreCase))
                        {
                            // The combo box is still disabled at this point, so this selection
                            // does not reassign SelectedServerInstance through
                            // OnServerInstanceSelected.
                            cb_ServerInstances.SelectedItem = lv_instance;
                            break;
                        }
                    }
                }

                // Enable the combo box.
                cb_ServerInstances.IsEnabled = true;
                cb_ServerInstances.Focus();
            }
            else if (e.Error != null)
            {
                // The enumeration exception is wrapped with context and passed to Error
                // subscribers, marshalled to the UI thread if needed.
                FireErrorEvent(new ApplicationException("Error enumerating SQL servers", e.Error));
            }
        }

        private void OnServerInstanceSelected(object sender, RoutedEventArgs e)
        {
            // Selection changes made while the list is disabled, during a browse or while results
            // are being applied, are ignored.
            if (cb_ServerInstances.IsEnabled)
            {
                if (cb_ServerInstances.SelectedValue != null)
                    SelectedServerInstance = cb_ServerInstances.SelectedValue.ToString();
                else
                    SelectedServerInstance = "";
            }
        }

        private void OnServerInstanceEntered(object sender, RoutedEventArgs e)
        {
            // Empty text is ignored, so the previously selected instance is kept.
            if (!string.IsNullOrEmpty(tb_EnteredInstance.Text))
            {
                SelectedServerInstance = tb_EnteredInstance.Text;
                cb_ServerInstances.SelectedItem = null;
            }
        }
    }
}
