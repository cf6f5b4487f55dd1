using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.ComponentModel;
using System.Reflection;


namespace EVDEVAN.Core.WPF
{
    /// <summary>
    /// Interaction logic for JALLALIOAboutPanel.xaml
    /// </summary>
    public partial class JALLALIOAboutPanel : StackPanel, INotifyPropertyChanged
    {
        
        /// <summary>
        /// Default canvas size, matching the DefaultValue attributes on CanvasHeight and
        /// CanvasWidth.
        /// </summary>
        private double kab_canvas_height = 400;
        private double kab_canvas_width = 600;

        private String kab_copyright_1_string;
        private String kab_copyright_2_string;
        private String kab_copyright_3_string;

        private String kab_version_1_string;
        private String kab_version_2_string;
        private String kab_version_3_string;

        /// <summary>
        /// Every text location starts at the origin, which the getters treat as unset when deciding
        /// whether to substitute a design-mode sample position.
        /// </summary>
        private Point kab_copyright_1_location = new Point(0, 0);
        private Point kab_copyright_2_location = new Point(0, 0);
        private Point kab_copyright_3_location = new Point(0, 0);

        private Point kab_version_1_location = new Point(0, 0);
        private Point kab_version_2_location = new Point(0, 0);
        private Point kab_version_3_location = new Point(0, 0);

        /// <summary>
        /// Starts at 6,6; unlike the text locations, it has no design-mode substitute, so the
        /// designer shows exactly this value.
        /// </summary>
        private Point kab_ok_button_location = new Point(6, 6);

        /// <summary>
        /// When true, OkButtonVisibility reports Collapsed, hiding the button for splash use.
        /// </summary>
        private bool kab_as_splash = false;

        private TimeSpan kab_splash_duration = TimeSpan.FromSeconds(3);

        /// <summary>
        /// Created in OnLoaded only when an assembly is known; otherwise it stays null and is never
        /// read.
        /// </summary>
        private EnvironmentHelper kab_eh = null;

        /// <summary>
        /// Captured in OnLoaded and closed by CmdCloseExecuted, so the close command depends on
        /// OnLoaded having run first.
        /// </summary>
        private Window kab_window;

        private Assembly kab_assembly;

        private string kab_build_date;
        /// <summary>
        /// Sentinel compared with each location field to detect a location that was never assigned.
        /// </summary>
        private static readonly Point Origin = new Point(0, 0);

        public event PropertyChangedEventHandler PropertyChanged;

        #region public stuff

        public JALLALIOAboutPanel()
        {
            ConstructorCommon(Assembly.GetEntryAssembly());
        }

        public JALLALIOAboutPanel(Assembly assembly)
        {
            ConstructorCommon(assembly);
        }

        /// <summary>
        /// Setting DataContext to the panel itself lets the XAML bind directly to these properties;
        /// the assembly is only stored here and is read later in OnLoaded.
        /// </summary>
        private void ConstructorCommon(Assembly assembly)
        {

            InitializeComponent();

            this.DataContext = this;

            kab_assembly = assembly;

        }

        public bool AsSplash
        {
            get { return kab_as_splash; }
            set 
            {
                // Only a real change notifies, and it notifies OkButtonVisibility because that
                // derived value is what bound elements see change.
                if (kab_as_splash != value )
                {
                    kab_as_splash = value;
                    FirePropertyChangedEvent("OkButtonVisibility");
                }
            }
        }

        [Browsable(true)]
        [Category("AboutSplash")]
        [Description("Height of canvas")]
        [DefaultValue(400)]
        public double CanvasHeight
        {
            get { return kab_canvas_height; }
            set 
            {
                // The equality guard keeps a binding that writes back the same value from raising
                // PropertyChanged again.
                if (kab_canvas_height != value)
                {
                    kab_canvas_height = value;
                    FirePropertyChangedEvent("CanvasHeight");
                }
            }
        }

        [Browsable(true)]
        [Category("AboutSplash")]
        [Description("Width of canvas")]
        [DefaultValue(600)]
        public double CanvasWidth
        {
            get { return kab_canvas_width; }
            set
            {
                if (kab_canvas_width != value)
                {
                    kab_canvas_width = value;
                    FirePropertyChangedEvent("CanvasWidth");
                }
            }
        }

        [Browsable(true)]
        [Category("AboutSplash")]
        [Description("Ok button bottom right corner relative to canvas")]
        public Point OkButtonLocation
        {
            get { return kab_ok_button_location; }
            // Sets and notifies unconditionally, even when the point is unchanged.
            set 
            { 
                kab_ok_button_location = value;
                FirePropertyChangedEvent("OkButtonLocation");
            }
        }

        public Visibility OkButtonVisibility
        {
            get
            {
                // AsSplash true gives Collapsed; false gives Visible.
                if (kab_as_splash)
                    return Visibility.Collapsed;
                
                return Visibility.Visible;
            }
        }

        [Browsable(true)]
        [Category("AboutSplash")]
        [Description("Timespan for display of splash screen")]
        public TimeSpan SplashDuration
        {
            // Defaults to three seconds from the field initializer.
            get { return kab_splash_duration; }
            set 
            {
                kab_splash_duration = value;
                FirePropertyChangedEvent("SplashDuration");
            }
        }

        [Browsable(true)]
        [Category("AboutSplash")]
        [DefaultValue(null)]
        [Description("Copyright string 1 location")]
        public Point CopyrightInfo1Location
        {
            get
            {
                // In design mode, an unset location is shown at 210,110 so the placeholder is
                // visible. A location set to 0,0 on purpose cannot be told apart from an unset
                // one, so the designer also moves it.
                if (DesignerProperties.GetIsInDesignMode(this) &&
                    kab_copyright_1_location == Origin)
                    return new Point(210, 110);

                return kab_copyright_1_location;
            }
            set 
            {
                kab_copyright_1_location = value;
                FirePropertyChangedEvent("CopyrightInfo1Location");
            }
        }

        [Browsable(true)]
        [Category("AboutSplash")]
        [DefaultValue(null)]
        [Description("Copyright string 1")]
        public String CopyrightInfo1String
        {
            get
            {
                // In design mode, placeholder text is always shown and overrides any assigned
                // value.
                if (DesignerProperties.GetIsInDesignMode(this))
                    return "Copyright by Example Corp. 2009-2009" + Environment.NewLine + "All rights reserved";

                return kab_copyright_1_string;
            }
            set 
            {
                kab_copyright_1_string = value;
                FirePropertyChangedEvent("CopyrightInfo1String");
                FirePropertyChangedEvent("CopyrightInfo1Visibility");
            }
        }

        public Visibility CopyrightInfo1Visibility
        {
            get 
            {
                // Delegates to the string overload, so at run time null or empty text collapses
                // the element.
                return GetVisibility(CopyrightInfo1String);
            }
        }

        [Browsable(true)]
        [Category("AboutSplash")]
        [DefaultValue(null)]
        [Description("Copyright string 2 location")]
        public Point CopyrightInfo2Location
        {
            get
            {
                // Sample position 230,130 is 20 units on from string 1's 210,110, so the designer
                // placeholders cascade rather than overlap.
                if (DesignerProperties.GetIsInDesignMode(this) &&
                    kab_copyright_2_location == Origin)
                    return new Point(230, 130);

                return kab_copyright_2_location;
            }
            set 
            {
                kab_copyright_2_location = value;
                FirePropertyChangedEvent("CopyrightInfo2Location");
            }
        }

        [Browsable(true)]
        [Category("AboutSplash")]
        [DefaultValue(null)]
        [Description("Copyright string 2")]
        public String CopyrightInfo2String
        {
            get
            {
                if (DesignerProperties.GetIsInDesignMode(this))
                    return "Copyright Info 2";

                return kab_copyright_2_string;
            }
            set 
            {
                kab_copyright_2_string = value;
                // Raises the paired visibility notification, as for string 1.
                FirePropertyChangedEvent("CopyrightInfo2String");
                FirePropertyChangedEvent("CopyrightInfo2Visibility");
            }
        }

        public Visibility CopyrightInfo2Visibility
        {
            get { return GetVisibility(CopyrightInfo2String); }
        }

        [Browsable(true)]
        [Category("AboutSplash")]
        [DefaultValue(null)]
        [Description("Copyright string 3 location")]
        public Point CopyrightInfo3Location
        {
            get 
            {
                // Continues the 20-unit cascade: 210,110, then 230,130, then 250,150.
                if (DesignerProperties.GetIsInDesignMode(this) &&
                    kab_copyright_3_location == Origin)
                    return new Point(250, 150);

                return kab_copyright_3_location;
            }
            set 
            {
                kab_copyright_3_location = value;
                FirePropertyChangedEvent("CopyrightInfo3Location");
            }
        }

        [Browsable(true)]
        [Category("AboutSplash")]
        [DefaultValue(null)]
        [Description("Copyright string 3")]
        public String CopyrightInfo3String
        {
            get
            {
                if (DesignerProperties.GetIsInDesignMode(this))
                    return "Copyright Info 3";

                return kab_copyright_3_string;
            }
            set 
            {
                kab_copyright_3_string = value;
                FirePropertyChangedEvent("CopyrightInfo3String");
                FirePropertyChangedEvent("CopyrightInfo3Visibility");
            }
        }

        public Visibility CopyrightInfo3Visibility
        {
            get { return GetVisibility(CopyrightInfo3String); }
        }

        public String BuildDate
        {
            get 
            {
                // In design mode, today's date stands in for the build date.
                if (DesignerProperties.GetIsInDesignMode(this))
                    return DateTime.Now.ToShortDateString();

                return kab_build_date;
            }
            set
            {
                // Guarded, so OnLoaded assigning an identical date raises no notification.
                if ( kab_build_date != value )
                {
                    kab_build_date = value;
                    FirePropertyChangedEvent("BuildDate");
                }
            }
        }

        [Browsable(true)]
        [Category("AboutSplash")]
        [DefaultValue(null)]
        [Description("Version string 1 location")]
        public Point VersionInfo1Location
        {
            get 
            {
                // Version placeholders cascade in the same way, 20 units apart: 10,10, then 30,30,
                // then 50,50.
                if (DesignerProperties.GetIsInDesignMode(this) &&
                    kab_version_1_location == Origin)
                    return new Point(10, 10);

                return kab_version_1_location;
            }
            set 
            {
                kab_version_1_location = value;
                FirePropertyChangedEvent("VersionInfo1Location");
            }
        }

        [Browsable(true)]
        [Category("AboutSplash")]
        [DefaultValue(null)]
        [Description("Version string 1")]
        public String VersionInfo1String
        {
            get
            {
                if (DesignerProperties.GetIsInDesignMode(this))
                    return "99.99.999.999";

                return kab_version_1_string;
            }
            set 
            {
                kab_version_1_string = value;
                FirePropertyChangedEvent("VersionInfo1String");
                // Notifies the derived visibility so the version element appears once OnLoaded
                // fills the text.
                FirePropertyChangedEvent("VersionInfo1Visibility");
            }
        }

        public Visibility VersionInfo1Visibility
        {
            get { return GetVisibility(VersionInfo1String); }
        }

        [Browsable(true)]
        [Category("AboutSplash")]
        [DefaultValue(null)]
        [Description("Version string 2 location")]
        public Point VersionInfo2Location
        {
            get 
            {
                if (DesignerProperties.GetIsInDesignMode(this) &&
                    kab_version_2_location == Origin)
                    return new Point(30, 30);

                return kab_version_2_location;
            }
            set 
            {
                kab_version_2_location = value;
                FirePropertyChangedEvent("VersionInfo2Location");
            }
        }

        [Browsable(true)]
        [Category("AboutSplash")]
        [DefaultValue(null)]
        [Description("Version string 2")]
        public String VersionInfo2String
        {
            get
            {
                if (DesignerProperties.GetIsInDesignMode(this))
                    return "Version Info 2";

                return kab_version_2_string;
            }
            set 
            {
                kab_version_2_string = value;
                FirePropertyChangedEvent("VersionInfo2String");
                FirePropertyChangedEvent("VersionInfo2Visibility");
            }
        }

        public Visibility VersionInfo2Visibility
        {
            get { return GetVisibility(VersionInfo2String); }
        }

        [Browsable(true)]
        [Category("AboutSplash")]
        [DefaultValue(null)]
        [Description("Version string 3 location")]
        public Point VersionInfo3Location
        {
            get 
            {
                if (DesignerProperties.GetIsInDesignMode(this) &&
                    kab_version_3_location == Origin)
                    return new Point(50, 50);

                return kab_version_3_location;
            }
            set 
            {
                kab_version_3_location = value;
                FirePropertyChangedEvent("VersionInfo3Location");
            }
        }

        [Browsable(true)]
        [Category("AboutSplash")]
        [DefaultValue(null)]
        [Description("Version string 3")]
        public String VersionInfo3String
        {
            get
            {
                if (DesignerProperties.GetIsInDesignMode(this))
                    return "Version Info 3";

                return kab_version_3_string;
            }
            set 
            {
                kab_version_3_string = value;
                FirePropertyChangedEvent("VersionInfo3String");
                FirePropertyChangedEvent("VersionInfo3Visibility");
            }
        }

        public Visibility VersionInfo3Visibility
        {
            get { return GetVisibility(VersionInfo3String); }
        }

        #endregion
        #region private stuff

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; the null check avoids a
        /// NullReferenceException before anything binds.
        /// </summary>
        public void FirePropertyChangedEvent(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private Visibility GetVisibility(String text)
        {
            // Starts Collapsed, and either design mode or non-empty text turns it Visible. At run
            // time, "" or null gives Collapsed and "1.0" gives Visible.
            Visibility returnValue = Visibility.Collapsed;
            if (DesignerProperties.GetIsInDesignMode(this))
                returnValue = Visibility.Visible;

            if (!String.IsNullOrEmpty(text))
                returnValue = Visibility.Visible;

            return returnValue;
        }

        /// <summary>
        /// Same rule as the string overload but reads the text of the control; the cast throws
        /// InvalidCastException for anything that is not a TextBlock.
        /// </summary>
        private Visibility GetVisibility(DependencyObject control)
        {
            Visibility returnValue = Visibility.Collapsed;
            if (DesignerProperties.GetIsInDesignMode(control))
                returnValue = Visibility.Visible;

            if (!String.IsNullOrEmpty(((TextBlock)control).Text))
                returnValue = Visibility.Visible;

            return returnValue;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {

            if (kab_assembly != null)
            {
                kab_eh = new EnvironmentHelper(kab_assembly);
                // Assigning through the properties rather than the fields raises both the string
                // and visibility notifications, so bound text appears after load.
                VersionInfo1String = kab_eh.ProductVersion.ToString();
                CopyrightInfo1String = kab_eh.ShortCopyright;
             
                // Formatted with the current culture's short date pattern.
                BuildDate = new AssemblyInfo(kab_assembly).BuildDateTime.ToShortDateString(); 
            }


            // Window.GetWindow returns null when the panel is not hosted in a Window.
            kab_window = Window.GetWindow(this);
        }

        #endregion

        private void CmdCloseCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Closing is always allowed, including in splash mode where the OK button is
            // collapsed.
            e.CanExecute = true;
        }

        private void CmdCloseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Closes the window captured in OnLoaded.
            kab_window.Close();
        }
    }
}
