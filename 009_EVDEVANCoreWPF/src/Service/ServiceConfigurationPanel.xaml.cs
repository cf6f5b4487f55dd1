namespace EVDEVAN.Core.WPF.Service {
    using System;
    using System.ComponentModel;
    using System.Data.SqlClient;
    using System.Diagnostics.CodeAnalysis;
    using System.Timers;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Controls;
    using EVDEVAN.Core.Service;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;

    /// <summary>
    /// Interaction logic for ServiceConfigurationPanel.xaml
    /// </summary>
    public partial class ServiceConfigurationPanel : GroupBox, INotifyPropertyChanged, IPartialWindow {
        /// <summary>
        /// Every ElevationManager call in this panel passes this AppId and CLSID pair, so changing
        /// either one changes which COM class is created for ISCUtility everywhere.
        /// </summary>
        private const string            SCUtilityAppId = "DE177E01-C449-4987-A1E0-C98567EB3047";
        private const string            SCUtilityClsid = "5C10AA8E-4A8F-464f-8882-2B95DA4A993E";

        private PartialWindowHelper     scp_partial_helper;
        
        private EnvironmentHelper       scp_environment_helper;
        private ServiceConfiguration    scp_configuration_item;
        private ValidationAggregator    scp_credentials_aggregator;
        private ValidationAggregator    scp_save_aggregator;

        // working copies of properties
        private string                  scp_service_password;
        private string                  scp_service_password_confirm;

        // worker variables
        private bool                    scp_commanding_is_ready;
        /// <summary>
        /// Only the ServicePassword setter sets this, and only a successful apply in
        /// CmdPropertiesExecuted clears it. Apply stays disabled while it is false.
        /// </summary>
        private bool                    scp_credentials_changed;

        /// <summary>
        /// These timestamps throttle the status queries in the CanExecute handlers. MinValue lets
        /// the first query run at once.
        /// </summary>
        private DateTime                scp_last_start_status_check = DateTime.MinValue;
        private DateTime                scp_last_stop_status_check = DateTime.MinValue;
        /// <summary>
        /// Start and Stop both report as executable until their first status query has run.
        /// </summary>
        private bool                    scp_last_start_status = true;
        private bool                    scp_last_stop_status = true;


        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public event PropertyChangedEventHandler PropertyChanged;

        public string ActiveConfigurationSetName {
            get {
                return this.BindingItem["ActiveConfigurationSetName"];
            }
        }

        /// <summary>
        /// This is null until SetBindingItem, or the design-time branch of OnLoaded, assigns it.
        /// Every indexer-backed property below then throws a NullReferenceException.
        /// </summary>
        private ServiceConfiguration BindingItem {
            get {
                return this.scp_configuration_item;
            }
        }

        /// <summary>
        /// This is evaluated on every read for the current MachineName. StartStopService raises
        /// PropertyChanged for it so that bindings read it again.
        /// </summary>
        public bool DoesServiceControllerNeedElevation {
            get {
                return EVDEVAN.Core.Com.ElevationManager.GetIsElevationRequired<EVDEVAN.Core.Service.ISCUtility>(SCUtilityAppId
                                                                                                                    , SCUtilityClsid
                                                                                                                    , this.MachineName
                                                                                                                    );
            }
        }

        /// <summary>
        /// The modified flag lives on the configuration object, not on the panel. CanCancelExecute
        /// and CanSaveExecute both read it.
        /// </summary>
        public bool IsBindingItemModified {
            get {
                return this.BindingItem.IsModified;
            }
            private set {
                this.BindingItem.IsModified = value;
            }
        }

        public string InstanceName {
            get {
                return this.BindingItem["InstanceName"];
            }
            set {
                this.BindingItem["InstanceName"] = value;
            }
        }

        public string MachineName {
            get {
                return this.BindingItem["MachineName"];
            }
            set {
                this.BindingItem["MachineName"] = value;
            }
        }

        private PartialWindowHelper PartialHelper {
            get {
                return this.scp_partial_helper;
            }
        }

        public string ServiceAccount {
            get {
                return this.BindingItem["ServiceAccount"];
            }
            set {
                // The password boxes are re-evaluated only when the account actually changes, so
                // typing the same value again does nothing.
                if ( value != this.ServiceAccount) {
                    this.BindingItem["ServiceAccount"] = value;
                    this.EnableDisablePasswords();
                }
            }
        }

        public string ServerDescription {
            get {
                return this.BindingItem["ServerDescription"];
            }
            set {
                this.BindingItem["ServerDescription"] = value;
            }
        }

        public string ServiceName {
            get {
                return this.BindingItem["ServiceName"];
            }
            set {
                this.BindingItem["ServiceName"] = value;
            }
        }

        /// <summary>
        /// The password is a working copy on the panel and never goes into BindingItem. It reaches
        /// the service only through CmdPropertiesExecuted. Any change marks the credentials as
        /// changed and revalidates the confirm box, whose validity depends on this value.
        /// </summary>
        public string ServicePassword {
            get {
                return this.scp_service_password;
            }
            set {
                if ( this.scp_service_password != value) {
                    this.scp_service_password = value;
                    this.scp_credentials_changed = true;
                    this.ValidatePasswords();
                }
            }
        }

        /// <summary>
        /// This is a plain store. It does not set scp_credentials_changed, so editing only the
        /// confirm box never enables Apply by itself.
        /// </summary>
        public string ServicePasswordConfirm {
            get {
                return this.scp_service_password_confirm;
            }
            set {
                this.scp_service_password_confirm = value;
            }
        }

        public String StartupConfigurationSetName {
            get {
                return this.BindingItem["StartupConfigurationSetName"];
            }
        }


        
        #region Constructors
        public ServiceConfigurationPanel() {
            this.InitializeComponent();
            // The aggregators exist only once InitializeComponent has loaded the XAML resources.
            // The cast throws if a resource key is renamed.
            this.scp_credentials_aggregator = (ValidationAggregator)this.Resources["CredentialsAggregator"];
            this.scp_save_aggregator = (ValidationAggregator)this.Resources["SaveAggregator"];
        }
        #endregion Constructors
        
        #region Methods
     
        /// <summary>
        /// Passwords apply only to named accounts. The three built-in accounts listed need none, so
        /// the boxes are disabled for them and also for a null or empty account. The match ignores
        /// case, so "nt authority\local service" also disables them.
        /// </summary>
        private void EnableDisablePasswords() {
            bool enabled = false;

            if ( string.IsNullOrEmpty( this.ServiceAccount) == false) {
                 enabled = !(String.Equals(this.ServiceAccount, "NT AUTHORITY\\NETWORK SERVICE", StringComparison.CurrentCultureIgnoreCase)
                        || String.Equals(this.ServiceAccount, "NT AUTHORITY\\LOCAL SYSTEM", StringComparison.CurrentCultureIgnoreCase)
                        || String.Equals(this.ServiceAccount, "NT AUTHORITY\\LOCAL SERVICE", StringComparison.CurrentCultureIgnoreCase)
                        );
            }
            this.tb_Password.IsEnabled = enabled;
            this.tb_Password_Confirm.IsEnabled = enabled;
            
            // cause the confirm password to be revalidated
            if ( enabled) {
                this.ValidatePasswords();
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Event Handling so cannot let anything leak out.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Required to catch exceptions do to compilation errors.")]
        private void FirePropertyChangedEvent(string propertyName) {
            // There are no subscribers until a binding attaches, so the event is null before then.
            if (this.PropertyChanged != null) {
                try {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
                catch ( System.Exception ) {
                    // We dont care about exceptions here, because if the event bombed out its externally generated.
                }
            }
        }

        /// <summary>
        /// Creates the utility with true as the last argument, while the status queries in the
        /// CanExecute handlers pass false. A failure to attach returns before any start or stop is
        /// attempted.
        /// </summary>
        private void StartStopService( bool startService) {
            
            EVDEVAN.Core.Service.ISCUtility scUtil;
            try {
                scUtil = EVDEVAN.Core.Com.ElevationManager.GetInstance<EVDEVAN.Core.Service.ISCUtility>(SCUtilityAppId
                                                                                                                , SCUtilityClsid
                                                                                                                , this.MachineName
                                                                                                                , true
                                                                                                                );
                // Open is called only when no handle is held yet. An instance that already has a
                // handle is used as it is.
                if (scUtil.Handle == IntPtr.Zero) {
                    scUtil.Open(this.ServiceName, MachineName);
                }
                this.FirePropertyChangedEvent("DoesServiceControllerNeedElevation");
            }
            catch ( System.Exception ex) {
                this.PartialHelper.SetException( ex, "Could not attach to service controller on machine " + MachineName);
                return;
            }

            try {
                if ( startService) {
                    // A service that is already running counts as success without calling Start.
                    // Start waits up to 3 seconds and Stop up to 4. A false result shows no
                    // message at all.
                    if ( scUtil.IsStarted || scUtil.Start( TimeSpan.FromSeconds( 3), true)) {
                        this.PartialHelper.SetInfoMessage("Service started on machine " + MachineName);
                    }
                } else {
                    if ( scUtil.IsStopped || scUtil.Stop( TimeSpan.FromSeconds( 4), true)) {
                        this.PartialHelper.SetInfoMessage("Service stopped on machine " + MachineName);
                    }
               }
            }
            catch ( System.Exception ex) {
                this.PartialHelper.SetException( ex, "Could not " + (startService ? "start" : "stop")  + " service on machine " + MachineName);
            }
        }

        /// <summary>
        /// Pushes the confirm box text into ServicePasswordConfirm so its validation rules run and
        /// update the aggregators. The Text binding must stay in the XAML, because
        /// GetBindingExpression returns null without it.
        /// </summary>
        private void ValidatePasswords() {
            // kick off validation, which will set the aggregators
            System.Windows.Data.BindingOperations.GetBindingExpression( this.tb_Password_Confirm, TextBox.TextProperty).UpdateSource();
        }

        #region Command Handlers

     
        private void CmdPropertiesCanExecute( object sender, CanExecuteRoutedEventArgs e) {

            // Apply needs a bound item, changed credentials and valid credential fields. With a
            // built-in account the boxes are disabled, so the passwords are not compared.
            if ( this.scp_commanding_is_ready && this.scp_credentials_changed && this.scp_credentials_aggregator.AggregateBoolean) {
                if ( this.tb_Password.IsEnabled == false) {
                    e.CanExecute = true;
                }
                else {
                    // if either password is string.empty we don't want to break with an exception so compare in a way that can defend against nulls
                    e.CanExecute = String.Equals( this.ServicePassword, this.ServicePasswordConfirm) == true;
                }
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Event Handling so cannot let anything leak out.")]
        private void CmdPropertiesExecuted( object sender, ExecutedRoutedEventArgs e) {
            // A mismatch stops here, before any COM instance is created, so nothing is written to
            // the service.
            if ( string.Equals( this.ServicePassword, this.ServicePasswordConfirm, StringComparison.CurrentCulture) == false) {
                MessageBox.Show( "The Password and Confirm Password field must match.", "HGS Configuration");
                e.Handled = true;
                return;
            }

            EVDEVAN.Core.Service.ISCUtility scUtil;
            try {
                scUtil = EVDEVAN.Core.Com.ElevationManager.GetInstance<EVDEVAN.Core.Service.ISCUtility>(SCUtilityAppId
                                                                                                                , SCUtilityClsid
                                                                                                                , this.MachineName
                                                                                                                , true
                                                                                                                );
                // As in StartStopService, a fresh instance is opened on this service first.
                if (scUtil.Handle == IntPtr.Zero) {
                    scUtil.Open(this.ServiceName, MachineName);
                }
            }
            catch ( System.Exception ex) {
                this.PartialHelper.SetException( ex, "Exception opening service on machine " + this.MachineName);
                e.Handled = true;
                return;
            }

            try {
                if (this.ServiceAccount == "NT AUTHORITY\\NETWORK SERVICE") {
                    string serverNetBiosDomainName = EVDEVAN.Win32.Interop.GetMachineNetBiosDomainName(this.MachineName);
                    string machineName = serverNetBiosDomainName + "\\" + this.MachineName + "$";
                }
            }
            catch ( Exception ex) {
                this.PartialHelper.SetException( ex, "Exception adding service account as database user");
                e.Handled = true;
                return;
            }

            try {
                // The account, password and start type take effect only at
                // CommitServiceConfiguration. Every apply also forces the start type to AutoStart.
                scUtil.ServiceAccount = this.ServiceAccount;
                scUtil.ServicePassword = this.ServicePassword;
                if ( scUtil.ServiceStartType != EVDEVAN.Win32.Api.SCApi.StartType.AutoStart) {
                    scUtil.ServiceStartType = EVDEVAN.Win32.Api.SCApi.StartType.AutoStart;
                }
                scUtil.CommitServiceConfiguration();
            }
            catch ( System.ComponentModel.Win32Exception w32ex) {
                if ( w32ex.NativeErrorCode == 1057) {
                    // Error 1057 account name is invalid or doesn't exist.
                    EVDEVAN.Core.WPF.MessageBoxes.MBWin32Error.Show( null, w32ex, "Service Information Update Error");
                }
                else {
                    this.PartialHelper.SetException( w32ex, "Exception updating service information on machine " + MachineName);
                }
                e.Handled = true;
                return;
            }
            catch ( System.Exception ex) {
                this.PartialHelper.SetException(ex, "Exception updating service information on machine " + MachineName);
                e.Handled = true;
                return;
            }

            // This is cleared only after a successful commit. After any failure Apply stays
            // enabled for a retry.
            this.scp_credentials_changed = false;
            e.Handled = true;
            return;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "e")]
        private void CmdStartCanExecute( object sender, CanExecuteRoutedEventArgs e) {
            // WPF calls CanExecute often, so the query runs at most once every 5 seconds and the
            // cached result answers in between. The time is stamped before the query, so a failing
            // query also waits out the interval. Start is allowed when the service is stopped or
            // no instance came back, and an exception disables it.
            if ( scp_commanding_is_ready == true && DateTime.Now - this.scp_last_start_status_check > TimeSpan.FromSeconds( 5)) {
                
                // try to rebuild the service utility
                try {
                    this.scp_last_start_status_check = DateTime.Now;
                    ISCUtility scUtil = EVDEVAN.Core.Com.ElevationManager.GetInstance<EVDEVAN.Core.Service.ISCUtility>(SCUtilityAppId
                                                                                                               , SCUtilityClsid
                                                                                                               , this.MachineName
                                                                                                               , false
                                                                                                               );
                    this.scp_last_start_status = (scUtil == null || scUtil.IsStopped == true);
                }
                catch ( Exception ex) {
                    this.scp_last_start_status = false;
                    this.PartialHelper.SetException( ex, "Could not attach to service controller on machine " + this.MachineName);
                }
            }

            e.Handled = true;
            e.CanExecute = this.scp_last_start_status;
            return;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Event Handling so cannot let anything leak out.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "e")]
        private void CmdStartExecuted( object sender, ExecutedRoutedEventArgs e) {

            this.StartStopService( true);

            e.Handled = true;
            return;
        }


        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "e")]
        private void CmdStopCanExecute( object sender, CanExecuteRoutedEventArgs e) {
            // The same throttle applies, at 1 second. Stop is allowed when the service is not
            // stopped or no instance came back.
            if ( scp_commanding_is_ready == true && DateTime.Now - this.scp_last_stop_status_check > TimeSpan.FromSeconds( 1)) {
                
                // try to rebuild the service utility
                try {
                    this.scp_last_stop_status_check = DateTime.Now;
                    ISCUtility scUtil = EVDEVAN.Core.Com.ElevationManager.GetInstance<EVDEVAN.Core.Service.ISCUtility>(SCUtilityAppId
                                                                                                               , SCUtilityClsid
                                                                                                               , this.MachineName
                                                                                                               , false
                                                                                                               );
                    this.scp_last_stop_status = (scUtil == null || scUtil.IsStopped == false);
                }
                catch ( Exception ex) {
                    this.scp_last_stop_status = false;
                    this.PartialHelper.SetException( ex, "Could not attach to service controller on machine " + this.MachineName);
                }
            }

            e.Handled = true;
            e.CanExecute = this.scp_last_stop_status;
            return;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Event Handling so cannot let anything leak out.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "e")]
        private void CmdStopExecuted( object sender, ExecutedRoutedEventArgs e) {

            this.StartStopService( false);

            e.Handled = true;
            return;
        }

        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "e")]
        private void CmdUseItCanExecute(object sender, CanExecuteRoutedEventArgs e) {
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Event Handling so cannot let anything leak out.")]
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "e")]
        private void CmdUseItExecuted(object sender, ExecutedRoutedEventArgs e) {
        }

        #endregion 

        #region Event Handlers
    
        /// <summary>
        /// Do all things that require service.
        /// </summary>
        private void OnLoaded( object sender, RoutedEventArgs e) {
            // The helpers are created here, not in the constructor, so PartialHelper is null
            // before Loaded.
            this.scp_partial_helper = new PartialWindowHelper( this);
            this.scp_environment_helper = new EnvironmentHelper();

            // At design time a placeholder configuration gives the bindings something to read.
            if ( Helpers.IsInDesignMode( this) == true) {
                this.scp_configuration_item = new ServiceConfiguration( "", "Design Time Service");
            }

            this.DataContext = this;
        }

        #endregion
        #endregion Methods

        #region IPartialWindow

        public bool CanCancelExecute() {
            bool result = true;

            // With no item bound there is nothing to lose, so cancel is allowed. Otherwise it is
            // allowed only while there are no unapplied changes.
            if ( this.BindingItem != null) {
                result = this.IsBindingItemModified == false;
            }
            return result;
        }

        /// <summary>
        /// Each call can set an info message as a side effect. Save needs a non-empty Server Name
        /// and valid fields, and it stays allowed when changes are unapplied, with a message shown.
        /// </summary>
        public bool CanSaveExecute() {
            bool result = false;

            if ( this.scp_commanding_is_ready == true && this.BindingItem != null) {
                if ( string.IsNullOrEmpty( this.InstanceName) == true) {
                    this.PartialHelper.SetInfoMessage("Server Name is required");
                }
                else if ( this.scp_save_aggregator.AggregateBoolean == true) {
                    result = true;
                    // allways have to save the new active configuration set
                    if ( this.IsBindingItemModified) {
                        this.PartialHelper.SetInfoMessage( "Change(s) made to running configuration have not been applied");
                    }
                }
            }
            return result;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "e")]
        public void OnCancelExecuted(object sender, ExecutedRoutedEventArgs e) {
        }


        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Event Handling so cannot let anything leak out.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "e")]
        public void OnSaveExecuted(object sender, ExecutedRoutedEventArgs e) {
        }

        public void SetBindingItem(object bindingItem) {

            // Assigning the item comes first, because EnableDisablePasswords reads ServiceAccount
            // from it. A null item passes the cast and then throws there. Any other type throws
            // InvalidCastException.
            this.scp_configuration_item = (ServiceConfiguration) bindingItem;
            this.DataContext = this;

            EnableDisablePasswords();

            // Set last, so the command handlers start querying only once an item and the password
            // state are in place.
            this.scp_commanding_is_ready = true;
        }

        #endregion
    }
}
