/*
 * Dialog window that edits a NetAddressConfig: its address, address type, port and DNS resolve
 * action. Most properties read and write straight through to Configuration, which is created on
 * first use, while private flags track user edits and completed saves. Every constructor runs the
 * bool constructor first, which loads the XAML, takes the validation aggregators from resources
 * and binds the Close and Save commands. OnLoaded copies the configuration into the radio buttons
 * and sets DataContext; Save can check an FQDN through DNS before storing the chosen resolve
 * action and closing with DialogResult true.
 */
using System;
using System.IO;
using System.Net;
using System.Xml.Serialization;
using System.ComponentModel;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Input;  // for standard edit commands

using EVDEVAN.Core.WPF;

namespace EVDEVAN.Core.Net
{
    public partial class NetAddressEditor : Window, IOwnedWindow
    {
        #region Variables
        /// <summary>
        /// tb_Port_ToolTipOpening fills in PortMinimum and PortMaximum; with the defaults the text
        /// reads "between 1 and 65535 inclusive".
        /// </summary>
        private const string nae_tb_FQDN_tooltip_template = "Enter the desired port number between {0} and {1} inclusive";

        ValidationAggregator nae_find_aggregator;
        ValidationAggregator nae_save_aggregator;

        private NetAddressConfig nae_config;
        private bool nae_allow_port_editing;
        /// <summary>
        /// Set once a save is accepted; IsModified combines it with nae_is_modified.
        /// </summary>
        private bool nae_has_saved;
        private bool nae_is_modified;
        /// <summary>
        /// Values from before the first change; an empty string means none has been recorded yet.
        /// </summary>
        private string nae_address_original = "";
        private string nae_port_original = "";
        /// <summary>
        /// Port bounds; this class uses them to build the port tooltip text.
        /// </summary>
        private int nae_port_maximum = 65535;
        private int nae_port_minimum = 1;
        private bool nae_allow_ipv4 = true;
        private bool nae_allow_ipv6 = true;
        private bool nae_allow_any = false;
        #endregion

        #region Attributes
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [XmlIgnore]
        [Browsable(false)]
        public String Address
        {
            get
            {
                return (Configuration.Address);
            }
            set
            {
                // The value before the first change becomes the original. If the configuration
                // address is still empty at that moment, nothing is recorded and the next set
                // tries again. Example: the config holds "host-a" and is set to "host-b", so
                // "host-a" is kept.
                if (String.IsNullOrEmpty(nae_address_original))
                {
                    nae_address_original = Address;
                }
                nae_is_modified = true;
                Configuration.Address = value;
                // The resolve-mode group only matters for FQDN addresses, which Save looks up
                // through DNS. The setter touches gb_ResolveMode, so it can only run after
                // InitializeComponent.
                gb_ResolveMode.IsEnabled = (AddressType == NetEnums.AddressType.FQDN);
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [XmlIgnore]
        [Browsable(false)]
        public NetEnums.AddressType AddressType
        {
            get
            {
                return (Configuration.NetAddressType);
            }
            set
            {
                Configuration.NetAddressType = value;
                // Keeps the enabled state of the resolve-mode group in step with the new type.
                gb_ResolveMode.IsEnabled = (value == NetEnums.AddressType.FQDN);
            }
        }

        /// <summary>
        /// Allow IPv4Any and IPv6Any options
        /// </summary>
        [DefaultValue(false)]
        [Category("Address Editing")]
        [Description("Allows IPv4Any and IPv6Any")]
        [XmlIgnore]
        [Browsable(true)]
        public bool AllowAny
        {
            get
            {
                return (nae_allow_any);
            }
            set
            {
                nae_allow_any = value;
            }
        }

        /// <summary>
        /// Allow editing of the IPv4 Address.
        /// </summary>
        [DefaultValue(true)]
        [Category("Address Editing")]
        [Description("Allows IPv4 Addresses")]
        [XmlIgnore]
        [Browsable(true)]
        public bool AllowIPv4
        {
            get
            {
                return (nae_allow_ipv4);
            }
            set
            {
                nae_allow_ipv4 = value;
                // Turning a family off disables its use radio, and UpdateAddressTypeSelections
                // also disables the options that need both families.
                rb_UseIPv4.IsEnabled = nae_allow_ipv4;
                UpdateAddressTypeSelections();
            }
        }

        /// <summary>
        /// Allow editing of the IPv6 Address.
        /// </summary>
        [DefaultValue(true)]
        [Category("Address Editing")]
        [Description("Allows IPv6 Addresses")]
        [XmlIgnore]
        [Browsable(true)]
        public bool AllowIPv6
        {
            get
            {
                return (nae_allow_ipv6);
            }
            set
            {
                nae_allow_ipv6 = value;
                rb_UseIPv6.IsEnabled = nae_allow_ipv6;
                UpdateAddressTypeSelections();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [XmlIgnore]
        [Browsable(false)]
        public NetAddressConfig Configuration
        {
            get
            {
                // Created lazily, so the getter never returns null, even when a constructor was
                // handed a null config.
                if (nae_config == null)
                {
                    nae_config = new NetAddressConfig();
                }
                return (nae_config);
            }
            private set
            {
                nae_config = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [XmlIgnore]
        [Browsable(false)]
        public String DisplayAddress
        {
            get
            {
                return (Configuration.ToString());
            }
        }
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [XmlIgnore]
        [Browsable(false)]
        public String Port
        {
            get
            {
                // An empty string stands for "no port specified" instead of a number.
                return (Configuration.PortSpecified == true) ? Configuration.Port.ToString() : "";
            }
            set
            {
                // Records the original port with the same first-change rule as Address.
                if (String.IsNullOrEmpty(nae_port_original))
                {
                    nae_port_original = Port;
                }
                nae_is_modified = true;
                // The value must parse as an Int32; Int32.Parse throws for empty or non-numeric
                // text.
                Configuration.Port = Int32.Parse(value);
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public bool IsModified
        {
            get
            {
                // After a successful save this is false even though the edit flag stays set, so
                // the Save command is disabled from then on.
                return ((nae_has_saved == false) && nae_is_modified);
            }
        }

        [DefaultValue(false)]
        [Category("Port Editing")]
        [Description("Enables the port editing feature")]
        [XmlIgnore]
        [Browsable(true)]
        public bool PortEditingAllowed
        {
            get
            {
                return (nae_allow_port_editing);
            }
            set
            {
                nae_allow_port_editing = value;
                // Hidden keeps the space of the label and text box in the layout, unlike
                // Collapsed.
                if (nae_allow_port_editing == true)
                {
                    lbl_Port.Visibility = Visibility.Visible;
                    tb_Port.Visibility = Visibility.Visible;
                }
                else
                {
                    lbl_Port.Visibility = Visibility.Hidden;
                    tb_Port.Visibility = Visibility.Hidden;
                }
            }
        }
        
        [DefaultValue(65535)]
        [Category("Port Editing")]
        [Description("Maximum allowed value for the port number")]
        [XmlIgnore]
        [Browsable(true)]
        public int PortMaximum
        {
            get
            {
                return (nae_port_maximum);
            }
            set
            {
                nae_port_maximum = value;
            }
        }
        
        [DefaultValue(1)]
        [Category("Port Editing")]
        [Description("Minimum allowed value for the port number")]
        [XmlIgnore]
        [Browsable(true)]
        public int PortMinimum
        {
            get
            {
                return (nae_port_minimum);
            }
            set
            {
                nae_port_minimum = value;
            }
        }

        [XmlIgnore]
        public NetAddressConfig.ResolveAction_Type ResolveAction
        {
            get
            {
                return (Configuration.ResolveAction);
            }
            set
            {
                Configuration.ResolveAction = value;
            }
        }
#endregion

        #region Creation
        public NetAddressEditor() :
            this(true)
        {
        }

        /// <summary>
        /// Every other constructor chains here first, so the controls and command bindings exist
        /// before they set Address or Configuration.
        /// </summary>
        public NetAddressEditor(bool enablePortEditing)
        {
            InitializeComponent();

            // The save aggregator's AggregateBoolean later decides, along with IsModified, whether
            // Save can run.
            nae_find_aggregator = (ValidationAggregator)Resources["FindAggregator"];
            nae_save_aggregator = (ValidationAggregator)Resources["SaveAggregator"];

            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, CloseCommandExecuted, CloseCommandCanExecute));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, SaveCommandExecuted, SaveCommandCanExecute));

            // Goes through the PortEditingAllowed setter, so the visibility of the port label and
            // box matches the argument.
            PortEditingAllowed = enablePortEditing;
        }

        public NetAddressEditor(String ipAddress) :
            this(ipAddress, true)
        {
        }

        public NetAddressEditor(String ipAddress, bool enablePortEditing) :
            this(enablePortEditing)
        {
            // This sets the modified flag, but OnLoaded clears it again before the user sees the
            // window.
            Address = ipAddress;
            btn_Cancel.IsEnabled = false;
        }

        public NetAddressEditor(NetAddressConfig netAddressConfig) :
            this(netAddressConfig, true)
        {
        }

        public NetAddressEditor(NetAddressConfig netAddressConfig, bool enablePortEditing) :
            this(enablePortEditing)
        {
            // Replaces the object behind every forwarding property; OnLoaded reads its
            // ResolveAction to pick a radio button.
            Configuration = netAddressConfig;
        }
        #endregion

        #region Handlers
        public void btn_Help_Click(object sender, RoutedEventArgs e)
        {
        }

        private void CloseCommandCanExecute(object target, CanExecuteRoutedEventArgs e)
        {
            // Closing is always allowed at the command level; the unsaved-edit check happens in
            // OnClosing.
            e.CanExecute = true;
        }

        private void CloseCommandExecuted(object target, ExecutedRoutedEventArgs e)
        {
            Close();
            e.Handled = true;
        }
        
        public static NetAddressEditor Deserialize(String the_xml)
        {
            // The one-argument constructor enables port editing for the deserialized
            // configuration.
            return new NetAddressEditor(NetAddressConfig.Deserialize(the_xml));
        }

        public static NetAddressEditor Deserialize(Stream repository_stream)
        {
            return new NetAddressEditor(NetAddressConfig.Deserialize(repository_stream));
        }

        private void gb_ResolvedModeChecked(object sender, RoutedEventArgs e)
        {
            // Any change of resolve mode counts as an edit; Handled stops the routed event from
            // bubbling further.
            nae_is_modified = true;
            e.Handled = true;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // The check uses the raw edit flag, not IsModified. The close is cancelled unless
            // DiscardChanges.Show returns true.
            if((nae_is_modified != false) && (NullableBool.IsFalse(DialogResult) == true))
            {
                e.Cancel = !EVDEVAN.Core.WPF.MessageBoxes.DiscardChanges.Show(this);
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // A ResolveAction outside these five cases leaves every radio unchecked.
            switch (Configuration.ResolveAction)
            {
                case NetAddressConfig.ResolveAction_Type.ACCEPT_FIRST: rb_AcceptFirst.IsChecked = true; break;
                case NetAddressConfig.ResolveAction_Type.PREFER_IPV4: rb_PreferIPv4.IsChecked = true; break;
                case NetAddressConfig.ResolveAction_Type.PREFER_IPV6: rb_PreferIPv6.IsChecked = true; break;
                case NetAddressConfig.ResolveAction_Type.USE_IPV4: rb_UseIPv4.IsChecked = true; break;
                case NetAddressConfig.ResolveAction_Type.USE_IPV6: rb_UseIPv6.IsChecked = true; break;
            }
            gb_ResolveMode.IsEnabled = (AddressType == NetEnums.AddressType.FQDN);

            // Cleared after the radios are set, so edits made during construction do not count and
            // the window opens unmodified.
            nae_is_modified = false;
            // Set last, so bindings to this window evaluate against the configuration as loaded.
            DataContext = this;
        }

        private void SaveCommandCanExecute(object target, CanExecuteRoutedEventArgs e)
        {
            // Example: typing a new address sets the flag, but Save stays disabled until the save
            // aggregator reports valid input. It is disabled again once a save completes.
            e.CanExecute = IsModified && nae_save_aggregator.AggregateBoolean;
        }

        private void SaveCommandExecuted(object target, ExecutedRoutedEventArgs e)
        {
            bool acceptAddress;

            // Only FQDN addresses are looked up; any other address type is accepted without DNS.
            if (AddressType == NetEnums.AddressType.FQDN)
            {
                IPHostEntry fqdnEntry;
                try
                {
                    try
                    {
                        // The wait cursor covers the blocking lookup. The finally block resets
                        // Cursor to null, so the inherited cursor returns, and it also runs when
                        // the goto leaves the try.
                        Cursor = System.Windows.Input.Cursors.Wait;
                        fqdnEntry = Dns.GetHostEntry(Address);
                    }
                    catch (Exception the_e)
                    {
                        // When the lookup fails, the user decides; the goto skips the empty-result
                        // and address-family checks.
                        acceptAddress = MessageBox.Show("Error while resolving FQDN: " + the_e.Message + "  -  Accept entered FQDN?", "DNS Resolution Error", MessageBoxButton.YesNo) == MessageBoxResult.Yes;
                        goto AcceptCheck;
                    }
                }
                finally
                {
                    Cursor = null;
                }
                
                IPAddress resolvedAddress;
                // A lookup that succeeds but yields no addresses also asks the user.
                if (fqdnEntry.AddressList.Length == 0)
                {
                    acceptAddress = MessageBox.Show("Entered FQDN does not resolve to an IP address.  -  Accept the entered address?", "DNS Resolution Failed", MessageBoxButton.YesNo) == MessageBoxResult.Yes;
                }
                else if (NullableBool.IsTrue(rb_UseIPv4.IsChecked) || NullableBool.IsTrue(rb_UseIPv6.IsChecked))
                {
                    // Only USE_IPV4 and USE_IPV6 demand an address of a given family. The other
                    // actions accept any non-empty result. The check reads the radio selection
                    // being saved; it is written back to Configuration only after acceptance,
                    // below.
                    EnumedIPAddress enumedEntry = new EnumedIPAddress(fqdnEntry);

                    if (NullableBool.IsTrue(rb_UseIPv4.IsChecked))
                    {
                        // When GetNextIPv4Address returns false, the user is asked whether to keep
                        // the name anyway.
                        if (! enumedEntry.GetNextIPv4Address(out resolvedAddress))
                        {
                            acceptAddress = MessageBox.Show("Entered FQDN does not resolve to an IPv4 address.  -  Accept the entered address?", "DNS Address Type", MessageBoxButton.YesNo) == MessageBoxResult.Yes;
                        }
                        else
                        {
                            acceptAddress = true;
                        }
                    }
                    else
                    {
                        if (! enumedEntry.GetNextIPv6Address(out resolvedAddress))
                        {
                            acceptAddress = MessageBox.Show("Entered FQDN does not resolve to an IPv6 address.  -  Accept the entered address?", "DNS Address Type", MessageBoxButton.YesNo) == MessageBoxResult.Yes;
                        }
                        else
                        {
                            acceptAddress = true;
                        }
                    }
                }
                else
                {
                    // The other resolve actions accept any non-empty result.
                    acceptAddress = true;
                }
            }
            else
            {
                acceptAddress = true;
            }
        // Every path reaches this point. If the user declines, the window stays open and
        // ResolveAction keeps its previous value.
        AcceptCheck:
            if (acceptAddress)
            {
                // Written only after acceptance. If no radio is checked, ResolveAction keeps its
                // previous value.
                if (NullableBool.IsTrue(rb_AcceptFirst.IsChecked))
                {
                    ResolveAction = NetAddressConfig.ResolveAction_Type.ACCEPT_FIRST;
                }
                else if (NullableBool.IsTrue(rb_PreferIPv4.IsChecked))
                {
                    ResolveAction = NetAddressConfig.ResolveAction_Type.PREFER_IPV4;
                }
                else if (NullableBool.IsTrue(rb_PreferIPv6.IsChecked))
                {
                    ResolveAction = NetAddressConfig.ResolveAction_Type.PREFER_IPV6;
                }
                else if (NullableBool.IsTrue(rb_UseIPv4.IsChecked))
                {
                    ResolveAction = NetAddressConfig.ResolveAction_Type.USE_IPV4;
                }
                else if (NullableBool.IsTrue(rb_UseIPv6.IsChecked))
                {
                    ResolveAction = NetAddressConfig.ResolveAction_Type.USE_IPV6;
                }

                // The saved flag makes IsModified false. WPF only lets DialogResult be set on a
                // window shown with ShowDialog.
                nae_has_saved = true;
                DialogResult = true;
                Close();
            }
            e.Handled = true;
        }

        public string Serialize()
        {
            // Delegates to the configuration's own serializer; ToString returns this same text.
            return (Configuration.Serialize());
        }

        public void Serialize(Stream repository_stream)
        {
            Configuration.Serialize(repository_stream);
        }
        
        private void tb_Port_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // Formatted each time the tooltip opens, so it shows the current PortMinimum and
            // PortMaximum.
            tb_Port.ToolTip = string.Format(nae_tb_FQDN_tooltip_template, PortMinimum, PortMaximum);
        }
        
        public override string ToString()
        {
            return(Serialize());
        }
        
        private void UpdateAddressTypeSelections()
        {
            // Accept-first and both prefer options need both families, so they are enabled only
            // when IPv4 and IPv6 are both allowed. Example: with AllowIPv6 false all three are
            // disabled, and with AllowIPv4 true rb_UseIPv4 stays enabled.
            rb_AcceptFirst.IsEnabled = (AllowIPv4 && AllowIPv6);
            rb_PreferIPv4.IsEnabled = rb_AcceptFirst.IsEnabled;
            rb_PreferIPv6.IsEnabled = rb_PreferIPv4.IsEnabled;
        }
        #endregion

        #region IOwnedWindow Members
        public bool CanClose(bool forceClose)
        {
            // Runs the OnClosing check on fresh arguments, so unsaved edits can bring up the
            // discard prompt; base.OnClosing also raises the window's Closing event. Returns true
            // when nothing cancelled.
            CancelEventArgs the_eventArgs = new CancelEventArgs();
            OnClosing(the_eventArgs);
            return(!the_eventArgs.Cancel);
        }

        /// <summary>
        /// Owner must implement IOwningWindow, as SetOwner sets it up, so the cast and the removal
        /// from its manager succeed.
        /// </summary>
        public void OnClosed()
        {

            ((IOwningWindow)Owner).OwnedWindowManager.Remove(this);
        }

        public void SetOwner(IOwningWindow owningWindow)
        {
            // Registers with the owner's manager before assigning Owner. owningWindow must also be
            // a Window for the cast to succeed.
            owningWindow.OwnedWindowManager.Add(this);
            Owner = (Window)owningWindow;
        }
        #endregion
    }
}
