using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace EVDEVAN.Core.WPF.Service
{
    /// <summary>
    /// Interaction logic for ConfigurationActivation.xaml
    /// </summary>
    public partial class ConfigurationActivation : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Stays "Cancel" when the window is closed without the UseIt command.
        /// </summary>
        string ca_result = "Cancel";
        string ca_activation_message;

        /// <summary>
        /// Parameterless constructor used by the designer, with a placeholder name.
        /// </summary>
        public ConfigurationActivation()
            : this ("DesginTime")
        {
        }

        // Properties
        public string ActivationMessage { get { return ca_activation_message; } }
        public string Result { get { return ca_result; } }

        // Events
        public event PropertyChangedEventHandler PropertyChanged;

        public ConfigurationActivation(string configurationSetName)
        {
            ca_activation_message = "Activate configuration set " + configurationSetName + "?";

            InitializeComponent();
        }        

        private void FirePropertyChangedEvent(string propertyName)
        {
            if (PropertyChanged != null)
            {
                try
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
                catch (Exception)
                {
                }
            }
        }
        
        private void CmdUseItCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // UseIt is always enabled in this window.
            e.CanExecute = true;
            e.Handled = true;
        }
        
        private void CmdUseItExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The command parameter must be a string or null. Any other type makes the cast throw.
            ca_result = (string)e.Parameter;
            e.Handled = true;
            this.Close();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Lets the XAML bind directly to ActivationMessage and Result.
            this.DataContext = this;
        }
    }
}
