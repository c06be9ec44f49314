/*
 * Code-behind for the main production window, which hands its work to a DevelopmentWorkspace set
 * as its DataContext. The constructor sets the current thread's UI culture from the "localization"
 * setting, connects the FTP updater to its event aggregator, and creates the workspace before
 * InitializeComponent, so XAML bindings find it when the window loads. The event handlers pass
 * project loading, closing, interface selection and update checks on to that workspace, and keep
 * the log view pinned to its bottom.
 */
using FluentFTP;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows.Interop;
using System.Threading;
using System.Net.Sockets;
using System.Globalization;
using mset.Properties;

namespace mset
{
    /// <summary>
    /// Interaktionslogik für ProductionWindow.xaml
    /// </summary>
    public partial class ProductionWindow : Window
    {
        /// <summary>
        /// True while the log view should follow new output to the end.
        /// </summary>
        private bool AutoScroll = true;

        public ProductionWindow()
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo((string)Properties.Settings.Default["localization"]);
            NSFtpUpdater.FtpUpdater.Instance.SetEventAggregator();
            DataContext = new DevelopmentWorkspace(this);
            
            
            InitializeComponent();

        }

        internal void OpenProject(string path)
        {
            if (DataContext != null)
            {
                ((DevelopmentWorkspace)this.DataContext).LoadProject(path);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Settings are saved before the workspace closes, so a failure in Close cannot lose
            // them.
            Properties.Settings.Default.Save();

            ((DevelopmentWorkspace)this.DataContext).Close();
        }

        #region :: Log View Utilities ::

        private void _scrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Zero extent change means the user scrolled rather than content growing, so only then
            // is the bottom position re-evaluated.
            if (e.ExtentHeightChange == 0)
            {
                if (_scrollViewer.VerticalOffset == _scrollViewer.ScrollableHeight)
                {
                    AutoScroll = true;
                }
                else
                {
                    AutoScroll = false;
                }
            }

            // Content grew while the view was at the bottom, so it jumps to the new end.
            if (AutoScroll == true && e.ExtentHeightChange != 0)
            {
                _scrollViewer.ScrollToVerticalOffset(_scrollViewer.ExtentHeight);
            }
        }

        #endregion

        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // reinitialize the interface
            ((DevelopmentWorkspace)this.DataContext).SelectInterfaceCommandExecute(null);
        }

        /// <summary>
        /// Same action as Label_MouseDown, for a second label.
        /// </summary>
        private void Label_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            // reinitialize the interface
            ((DevelopmentWorkspace)this.DataContext).SelectInterfaceCommandExecute(null);
        }

        /// <summary>
        /// Runs the update check as soon as the indicator element is initialized.
        /// </summary>
        private void UpdateAvailable_Initialized(object sender, EventArgs e)
        {
            ((DevelopmentWorkspace)this.DataContext).CheckUpdate();
        }

        /// <summary>
        /// Checks for interface selection only once the window is loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ((DevelopmentWorkspace)this.DataContext).CheckIfSelectInterfaceNeeded();
        }
    }
}
