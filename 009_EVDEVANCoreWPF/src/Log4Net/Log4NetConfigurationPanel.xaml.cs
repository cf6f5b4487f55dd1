using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Design;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using EVDEVAN.Core.Log4Net;
using EVDEVAN.Core.Net;
using EVDEVAN.Core.WPF;

namespace EVDEVAN.Core.WPF.Log4Net
{
  /// <summary>
  /// Interaction logic for Log4NetConfigurationPanel.xaml
  /// </summary>
  public partial class Log4NetConfigurationPanel : GroupBox, INotifyPropertyChanged, IPartialWindow
  {
    #region Data Members

    // Private
    private PartialWindowHelper l4ncp_partial_helper = null;
    private EnvironmentHelper l4ncp_environment_helper = null;
    private Log4NetConfiguration l4ncp_configuration_item = null;
    private Log4NetLevelInfoCollection l4ncp_level_info = null;
    private SaveFileDialog l4ncp_file_save_dialog = null;
    private ValidationAggregator l4ncp_email_aggregator = null;
    private ValidationAggregator l4ncp_save_aggregator = null;
    private NetAddressConfig l4ncp_smtp_server = null;
    /// <summary>
    /// Becomes true only once the panel has loaded and a configuration item is bound, in either
    /// order. Every CanExecute handler checks it, so commands stay disabled until both have
    /// happened.
    /// </summary>
    private bool l4ncp_commanding_is_ready = false;
    private bool l4ncp_is_loaded = false;

    #endregion

    #region Event Handling

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    // Public Properties
    public int AuditFileMaxSize
    {
      get
      {
        // Unboxing cast: the stored value must be a boxed int, or this throws
        // InvalidCastException.
        return (int)BindingItem.GetAuditProperty("FileMaxSize");
      }
      set
      {
        BindingItem.SetAuditProperty("FileMaxSize", value);
      }
    }
    public string AuditFilePath
    {
      get
      {
        return (string)BindingItem.GetAuditProperty("FilePath");
      }
      set
      {
        BindingItem.SetAuditProperty("FilePath", value);
        // Raised so the bound text updates when the browse command assigns the path from code.
        FirePropertyChangedEvent("AuditFilePath");
      }
    }
    private Log4NetConfiguration BindingItem
    {
      get
      {
        return l4ncp_configuration_item;
      }
    }
    private SaveFileDialog FileSave
    {
      get
      {
        // Created once and shared by the audit and trace browse paths, so Title, FileName and
        // InitialDirectory are set again on every use.
        if (l4ncp_file_save_dialog == null)
        {
          l4ncp_file_save_dialog = new SaveFileDialog();
          l4ncp_file_save_dialog.AddExtension = false;
          l4ncp_file_save_dialog.CheckFileExists = false;
          l4ncp_file_save_dialog.DereferenceLinks = true;
        }
        return l4ncp_file_save_dialog;
      }
    }
    public bool HasAuditSettings { get { return BindingItem.HasAuditSettings; } }
    public bool HasSMTPSettings { get { return BindingItem.HasSMTPSettings; } }
    public bool HasTraceSettings { get { return BindingItem.HasTraceSettings; } }
    // This should not be used
    public string this[string index]
    {
      get
      {
        Console.WriteLine(index);
        return "BLAH";
      }
      set
      {
        Console.WriteLine(index);
      }
    }
    public bool IsBindingItemModified
    {
      get
      {
        // BindingItem must derive from PersistableSerialization<Log4NetConfiguration>, or this
        // cast throws.
        return BindingItem.IsModified;
      }
      private set
      {
        BindingItem.IsModified = value;
      }
    }
    public bool IsSMTPServerEnabled
    {
      get
      {
        // E-mail alerts count as enabled whenever a To address is present; this decides whether
        // CanSaveExecute checks the SMTP fields.
        return (!string.IsNullOrEmpty(SMTPToAddress));
      }
    }
    private PartialWindowHelper PartialHelper { get { return l4ncp_partial_helper; } }
    public string SMTPFromAddress
    {
      get
      {
        return (string)BindingItem.GetSMTPProperty("From");
      }
      set
      {
        BindingItem.SetSMTPProperty("From", value);
      }
    }
    public string SMTPLevel
    {
      get
      {
        return (string)BindingItem.GetSMTPProperty("Level");
      }
      set
      {
        BindingItem.SetSMTPProperty("Level", value);
      }
    }
    public IList<Log4NetLevelInfo> SMTPLevels
    {
      get
      {
        return l4ncp_level_info.SMTPLevels;
      }
    }
    public string SMTPPassword
    {
      get
      {
        return (string)BindingItem.GetSMTPProperty("Password");
      }
      set
      {
        BindingItem.SetSMTPProperty("Password", value);
      }
    }
    public bool SMTPRequiresEncryption
    {
      get
      {
        return (bool)BindingItem.GetSMTPProperty("RequiresEncryption");
      }
      set
      {
        BindingItem.SetSMTPProperty("RequiresEncryption", value);
      }
    }
    public NetAddressConfig SMTPServer
    {
      get
      {
        // Deserialized once and cached. An empty stored address returns null without caching, so
        // it is read again on the next access.
        if (l4ncp_smtp_server == null)
        {
          string serializedSmtpServer = BindingItem.GetSMTPProperty("ServerAddress") as string;

          if (string.IsNullOrEmpty(serializedSmtpServer))
          {
            return null;
          }
          l4ncp_smtp_server = NetAddressConfig.Deserialize(serializedSmtpServer);
        }
        return l4ncp_smtp_server;
      }
      set
      {
        l4ncp_smtp_server = value;
        // Stored in serialized form on every set so the cache and the configuration agree.
        BindingItem.SetSMTPProperty("ServerAddress", value.Serialize());
        FirePropertyChangedEvent("SMTPServer");
      }
    }
    public string SMTPSubject
    {
      get
      {
        return (string)BindingItem.GetSMTPProperty("Subject");
      }
      set
      {
        BindingItem.SetSMTPProperty("Subject", value);
      }
    }
    public string SMTPToAddress
    {
      get
      {
        return (string)BindingItem.GetSMTPProperty("To");
      }
      set
      {
        BindingItem.SetSMTPProperty("To", value);
        // IsSMTPServerEnabled is derived from To, so its bindings are told to re-read.
        FirePropertyChangedEvent("IsSMTPServerEnabled");
      }
    }
    public string SMTPUserId
    {
      get
      {
        return (string)BindingItem.GetSMTPProperty("UserId");
      }
      set
      {
        BindingItem.SetSMTPProperty("UserId", value);
      }
    }
    public int TraceFileMaxCycles
    {
      get
      {
        return (int)BindingItem.GetTraceProperty("FileMaxCycles");
      }
      set
      {
        BindingItem.SetTraceProperty("FileMaxCycles", value);
      }
    }
    public int TraceFileMaxSize
    {
      get
      {
        return (int)BindingItem.GetTraceProperty("FileMaxSize");
      }
      set
      {
        BindingItem.SetTraceProperty("FileMaxSize", value);
      }
    }
    public string TraceFilePath
    {
      get
      {
        return (string)BindingItem.GetTraceProperty("FilePath");
      }
      set
      {
        BindingItem.SetTraceProperty("FilePath", value);
        FirePropertyChangedEvent("TraceFilePath");
      }
    }
    public string TraceLevel
    {
      get
      {
        return (string)BindingItem.GetTraceProperty("Level");
      }
      set
      {
        BindingItem.SetTraceProperty("Level", value);
      }
    }
    public IList<Log4NetLevelInfo> TraceLevels
    {
      get
      {
        return l4ncp_level_info.TraceLevels;
      }
    }

    // Constructor
    public Log4NetConfigurationPanel()
    {
      InitializeComponent();
      // Resources from the XAML exist only after InitializeComponent, so these lookups must follow
      // it.
      this.l4ncp_email_aggregator = (ValidationAggregator)this.Resources["EmailAggregator"];
      this.l4ncp_save_aggregator = (ValidationAggregator)this.Resources["SaveAggregator"];
    }

    private void FirePropertyChangedEvent(string propertyName)
    {
      if (this.PropertyChanged != null)
      {
        // A failing handler is ignored so it cannot break the setter that raised the change.
        try
        {
          this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        catch (Exception)
        {
          // just eat the exception
        }
      }
    }
    public void SetAllowedLog4NetLevels(Tuple<string, string>[] smtpLevels, Tuple<string, string>[] traceLevels)
    {
      // Must run before SMTPLevels or TraceLevels are read, since both read from this collection.
      l4ncp_level_info = new Log4NetLevelInfoCollection(smtpLevels, traceLevels);
      FirePropertyChangedEvent("SMTPLevels");
      FirePropertyChangedEvent("TraceLevels");
    }
    #region Event Handlers

    private void CmdBrowseCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = l4ncp_commanding_is_ready;
      e.Handled = true;
    }

    private void CmdBrowseExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      if ((string)e.Parameter == "Audit")
      {
        FileSave.Title = "Select the folder and filename for the Audit files";
        if (string.IsNullOrEmpty(AuditFilePath))
        {
          FileSave.FileName = l4ncp_environment_helper.CommonProductDataPath + Path.DirectorySeparatorChar + "Audit.log";
        }
        else
        {
          FileSave.FileName = AuditFilePath;
        }
        // The dialog gets the folder and the bare name separately; e.g. C:\Data\Audit.log gives
        // InitialDirectory C:\Data and FileName Audit.log.
        FileSave.InitialDirectory = Path.GetDirectoryName(FileSave.FileName);
        FileSave.FileName = Path.GetFileName(FileSave.FileName);
        if (FileSave.ShowDialog().IsTrue())
        {
          AuditFilePath = FileSave.FileName;
          // Choosing the audit file also fills an empty trace path with Trace.log in the same
          // folder.
          if (string.IsNullOrEmpty(TraceFilePath))
          {
            TraceFilePath = Path.GetDirectoryName(AuditFilePath) + Path.DirectorySeparatorChar + "Trace.log";
          }
        }
      }
      else if ((string)e.Parameter == "Trace")
      {
        FileSave.Title = "Select the folder and filename for the Diagnostic Trace files";
        if (string.IsNullOrEmpty(TraceFilePath))
        {
          FileSave.FileName = l4ncp_environment_helper.CommonProductDataPath + Path.DirectorySeparatorChar + "Trace.log";
        }
        else
        {
          FileSave.FileName = TraceFilePath;
        }
        FileSave.InitialDirectory = Path.GetDirectoryName(FileSave.FileName);
        FileSave.FileName = Path.GetFileName(FileSave.FileName);
        if (FileSave.ShowDialog().IsTrue())
        {
          TraceFilePath = FileSave.FileName;
        }
      }
      e.Handled = true;
    }

    private void CmdEditCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      if (l4ncp_commanding_is_ready && ((string)e.Parameter == "FQDN"))
      {
        // The server can be edited only once a To address exists; otherwise CanExecute stays
        // false.
        e.CanExecute = !string.IsNullOrEmpty(SMTPToAddress);
      }
    }

    private void CmdEditExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      if ((string)e.Parameter == "FQDN")
      {
        NetAddressEditor addressEditor;

        if (SMTPServer == null)
        {
          // With no stored server, the editor starts from a new address built with 25, the
          // standard SMTP port.
          addressEditor = new NetAddressEditor(new NetAddressConfig(25));
        }
        else
        {
          addressEditor = new NetAddressEditor(SMTPServer);
        }
        // PartialHelper is created in OnLoaded, so this needs the panel loaded, which the
        // CanExecute check ensures.
        addressEditor.Owner = PartialHelper.ContainingWindow;
        if (addressEditor.ShowDialog().IsTrue())
        {
          SMTPServer = addressEditor.Configuration;
        }
        e.Handled = true;
      }
    }

    private void CmdExecuteCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      if (l4ncp_commanding_is_ready)
      {
        // Needs a To address and valid e-mail fields together.
        e.CanExecute = (!string.IsNullOrEmpty(SMTPToAddress)) && (l4ncp_email_aggregator.AggregateBoolean);
      }
    }

    private void CmdExecuteExecuted(object sender, ExecutedRoutedEventArgs e)
    {
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      l4ncp_partial_helper = new PartialWindowHelper(this);
      l4ncp_environment_helper = new EnvironmentHelper();
      // At design time a placeholder with Audit, SMTP and Trace sections gives the bindings
      // something to read.
      if (Helpers.IsInDesignMode(this) && (l4ncp_configuration_item == null))
      {
        l4ncp_configuration_item = new Log4NetConfiguration(new string[] { "Audit", "SMTP", "Trace" });
      }
      DataContext = this;
      l4ncp_is_loaded = true;
      // Commands are enabled here only if SetBindingItem already ran; otherwise SetBindingItem
      // enables them later.
      if (BindingItem != null)
      {
        l4ncp_commanding_is_ready = l4ncp_is_loaded;
      }
    }

    #endregion

    #region IPartialWindow Implementation

    public bool CanCancelExecute()
    {
      bool result = true;

      if (BindingItem != null)
      {
        // Cancel is allowed only while the bound item is unmodified; with no item it is always
        // allowed.
        result = !IsBindingItemModified;
      }
      return result;
    }
    public bool CanSaveExecute()
    {
      // Rules are checked in order, and only the first failing one sets the info message. The
      // result stays false until every rule passes and both aggregators report valid.
      bool result = false;

      if (l4ncp_commanding_is_ready)
      {
        if (BindingItem != null)
        {
          if (string.IsNullOrEmpty(AuditFilePath))
          {
            PartialHelper.SetInfoMessage("Audit Log path is required");
          }
          else if (AuditFileMaxSize == 0)
          {
            PartialHelper.SetInfoMessage("Audit Log maximum size is required");
          }
          else if (string.IsNullOrEmpty(TraceFilePath))
          {
            PartialHelper.SetInfoMessage("Trace file path is required");
          }
          else if (TraceFileMaxSize == 0)
          {
            PartialHelper.SetInfoMessage("Trace File maximum size is required");
          }
          else if (TraceFileMaxCycles == 0)
          {
            PartialHelper.SetInfoMessage("Trace File cycle count is required");
          }
          else
          {
            if (IsSMTPServerEnabled)
            {
              if (string.IsNullOrEmpty(SMTPFromAddress))
              {
                PartialHelper.SetInfoMessage("SMTP From Address is required");
              }
              else if (string.IsNullOrEmpty(SMTPSubject))
              {
                PartialHelper.SetInfoMessage("SMTP Subject is required");
              }
              else if ((SMTPServer == null) || string.IsNullOrEmpty(SMTPServer.Address))
              {
                PartialHelper.SetInfoMessage("SMTP Server and Port is required");
              }
              else if (string.IsNullOrEmpty(SMTPUserId) ^ string.IsNullOrEmpty(SMTPPassword))
              {
                PartialHelper.SetInfoMessage("SMTP Server UserId and SMTP Server Password must either be both supplied or blank");
              }
              else
              {
                if (l4ncp_save_aggregator.AggregateBoolean && l4ncp_email_aggregator.AggregateBoolean)
                {
                  result = true;
                  // Saving stays allowed with a modified item; the message only notes the
                  // unapplied changes.
                  if (IsBindingItemModified)
                  {
                    PartialHelper.SetInfoMessage("Change(s) made to running configuration have not been applied");
                  }
                }
              }
            }
            else // SMTP not selected so we're good
            {
              if (l4ncp_save_aggregator.AggregateBoolean && l4ncp_email_aggregator.AggregateBoolean)
              {
                result = true;
                if (IsBindingItemModified)
                {
                  PartialHelper.SetInfoMessage("Change(s) made to running configuration have not been applied");
                }
              }
            }
          }
        }
      }
      return result;
    }
    public void OnCancelExecuted(object sender, ExecutedRoutedEventArgs e)
    {
    }
    public void OnSaveExecuted(object sender, ExecutedRoutedEventArgs e)
    {
    }

    public void SetBindingItem(object bindingItem)
    {
      // Any other type throws InvalidCastException. Commands become ready here only if the panel
      // has already loaded. The SMTP server is read again from the new item.
      l4ncp_configuration_item = (Log4NetConfiguration)bindingItem;      
      l4ncp_smtp_server = null;
      this.DataContext = this;
      l4ncp_commanding_is_ready = l4ncp_is_loaded;
    }

    #endregion
  }
}
