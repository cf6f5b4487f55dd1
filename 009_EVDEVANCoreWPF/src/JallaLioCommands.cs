/*
 * Exposes twelve routed UI commands as static read-only properties for the WPF command system.
 * Each getter creates its RoutedUICommand on first read, with a display text and a
 * JallaLio-prefixed name and this class as owner, and returns that same instance on every later
 * read, so bindings and handlers registered against it match by reference. All getters share one
 * lock on the class's Type object.
 */
using System.Windows;
using System.Windows.Input;

namespace EVDEVAN.Core.WPF
{
    public static class JallaLioCommands
    {
        /// <summary>
        /// Each field stays null until its property is first read and is never reset afterwards.
        /// </summary>
        private static RoutedUICommand kc_browse_command;
        private static RoutedUICommand kc_chart_action_command;
        private static RoutedUICommand kc_duplicate_command;
        private static RoutedUICommand kc_edit_command;
        private static RoutedUICommand kc_execute_command;
        private static RoutedUICommand kc_menu_command;
        private static RoutedUICommand kc_radio_button_command;
        private static RoutedUICommand kc_restart_command;
        private static RoutedUICommand kc_sort_command;
        private static RoutedUICommand kc_start_command;
        private static RoutedUICommand kc_stop_command;
        private static RoutedUICommand kc_use_it_command;

        /// <summary>
        /// Browse: display text "Browse", command name "JallaLioBrowse"; the outer null check skips
        /// the lock once the command exists.
        /// </summary>
        public static RoutedUICommand Browse
        {
            get
            {
                // The lock is taken only while the field is still null; the second check inside it
                // stops two threads racing on the first read from creating two commands.
                if (kc_browse_command == null)
                    lock (typeof(JallaLioCommands))
                    {
                        if (kc_browse_command == null)
                            kc_browse_command = new RoutedUICommand("Browse", "JallaLioBrowse", typeof(JallaLioCommands));
                    }
                return kc_browse_command;
            }
        }

        /// <summary>
        /// ChartAction's name differs from its text only by the JallaLio prefix, the scheme every
        /// command here uses.
        /// </summary>
        public static RoutedUICommand ChartAction
        {
            get
            {
                if (kc_chart_action_command == null)
                    lock (typeof(JallaLioCommands))
                    {
                        if (kc_chart_action_command == null)
                            kc_chart_action_command = new RoutedUICommand("ChartAction", "JallaLioChartAction", typeof(JallaLioCommands));
                    }
                return kc_chart_action_command;
            }
        }

        /// <summary>
        /// The text "Duplicate" is what command sources show, while "JallaLioDuplicate" identifies
        /// the command.
        /// </summary>
        public static RoutedUICommand Duplicate
        {
            get
            {
                if (kc_duplicate_command == null)
                    lock (typeof(JallaLioCommands))
                    {
                        if (kc_duplicate_command == null)
                            kc_duplicate_command = new RoutedUICommand("Duplicate", "JallaLioDuplicate", typeof(JallaLioCommands));
                    }
                return kc_duplicate_command;
            }
        }

        /// <summary>
        /// Edit shares the class-wide lock with the other getters, so first reads of different
        /// commands wait on each other; later reads take no lock.
        /// </summary>
        public static RoutedUICommand Edit
        {
            get
            {
                if (kc_edit_command == null)
                    lock (typeof(JallaLioCommands))
                    {
                        if (kc_edit_command == null)
                            kc_edit_command = new RoutedUICommand("Edit", "JallaLioEdit", typeof(JallaLioCommands));
                    }
                return kc_edit_command;
            }
        }

        /// <summary>
        /// Execute returns one instance to every caller, so bindings made in different places refer
        /// to the same command.
        /// </summary>
        public static RoutedUICommand Execute
        {
            get
            {
                if (kc_execute_command == null)
                    lock (typeof(JallaLioCommands))
                    {
                        if (kc_execute_command == null)
                            kc_execute_command = new RoutedUICommand("Execute", "JallaLioExecute", typeof(JallaLioCommands));
                    }
                return kc_execute_command;
            }
        }

        /// <summary>
        /// Menu's command is created without input gestures; any gesture has to be attached by the
        /// code that binds it.
        /// </summary>
        public static RoutedUICommand Menu
        {
            get
            {
                if (kc_menu_command == null)
                    lock (typeof(JallaLioCommands))
                    {
                        if (kc_menu_command == null)
                            kc_menu_command = new RoutedUICommand("Menu", "JallaLioMenu", typeof(JallaLioCommands));
                    }
                return kc_menu_command;
            }
        }

        /// <summary>
        /// RadioButton routes through the element tree from its target until a CommandBinding
        /// handles it.
        /// </summary>
        public static RoutedUICommand RadioButton
        {
            get
            {
                if (kc_radio_button_command == null)
                    lock (typeof(JallaLioCommands))
                    {
                        if (kc_radio_button_command == null)
                            kc_radio_button_command = new RoutedUICommand("RadioButton", "JallaLioRadioButton", typeof(JallaLioCommands));
                    }
                return kc_radio_button_command;
            }
        }

        /// <summary>
        /// Restart is created on the first read and kept for the lifetime of the process.
        /// </summary>
        public static RoutedUICommand Restart
        {
            get
            {
                if (kc_restart_command == null)
                    lock (typeof(JallaLioCommands))
                    {
                        if (kc_restart_command == null)
                            kc_restart_command = new RoutedUICommand("Restart", "JallaLioRestart", typeof(JallaLioCommands));
                    }
                return kc_restart_command;
            }
        }

        /// <summary>
        /// Reading Sort performs no sorting; that is left to whatever handler a CommandBinding
        /// attaches.
        /// </summary>
        public static RoutedUICommand Sort
        {
            get
            {
                if (kc_sort_command == null)
                    lock (typeof(JallaLioCommands))
                    {
                        if (kc_sort_command == null)
                            kc_sort_command = new RoutedUICommand("Sort", "JallaLioSort", typeof(JallaLioCommands));
                    }
                return kc_sort_command;
            }
        }

        /// <summary>
        /// Start follows the same lazy, locked creation; the instance is never replaced once set.
        /// </summary>
        public static RoutedUICommand Start
        {
            get
            {
                if (kc_start_command == null)
                    lock (typeof(JallaLioCommands))
                    {
                        if (kc_start_command == null)
                            kc_start_command = new RoutedUICommand("Start", "JallaLioStart", typeof(JallaLioCommands));
                    }
                return kc_start_command;
            }
        }

        /// <summary>
        /// Stop: text "Stop", name "JallaLioStop".
        /// </summary>
        public static RoutedUICommand Stop
        {
            get
            {
                if (kc_stop_command == null)
                    lock (typeof(JallaLioCommands))
                    {
                        if (kc_stop_command == null)
                            kc_stop_command = new RoutedUICommand("Stop", "JallaLioStop", typeof(JallaLioCommands));
                    }
                return kc_stop_command;
            }
        }

        /// <summary>
        /// UseIt's display text is "UseIt" and its name "JallaLioUseIt"; reading it is the only
        /// thing that creates it.
        /// </summary>
        public static RoutedUICommand UseIt
        {
            get
            {
                if (kc_use_it_command == null)
                    lock (typeof(JallaLioCommands))
                    {
                        if (kc_use_it_command == null)
                            kc_use_it_command = new RoutedUICommand("UseIt", "JallaLioUseIt", typeof(JallaLioCommands));
                    }
                return kc_use_it_command;
            }
        }
    }
}
