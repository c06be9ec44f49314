using System;
using System.Windows;
using System.Windows.Threading;
using mset.NSEventAggregator;
using mset.NSEventAggregator.Arguments;
using Prism.Events;

namespace mset.NSWaitingFrame
{
    /// <summary>
    /// Interaction logic for WaitingWindow.xaml
    /// </summary>
    public partial class WaitingWindow : Window
    {
        /// <summary>
        /// Set by the Abort button, or when the window is closed while visible. Nothing here resets
        /// it.
        /// </summary>
        public bool IsAbort { get; set; } = false;

        /// <summary>
        /// Closing is cancelled unless a Dispose message allowed it. Any other close attempt leaves
        /// the window open.
        /// </summary>
        private bool canClose = false;

        public WaitingWindow(IEventAggregator ea)
        {
            this.InitializeComponent();
            this.Ea = ea;
            Ea.GetEvent<WaitingWindowEvent>().Subscribe(this.WaitingWindowEventMethod);
        }

        private void WaitingWindowEventMethod(WaitingWindowArgument arg)
        {
            if (arg.Direction == WaitingWindowArgument.DirectionType.UpdatePopup)
            {
                this.Text.Text = arg.Message;
                // Every update withdraws permission to close. Only the Dispose branch grants it
                // again, just before calling Close.
                this.canClose = false;
                if (arg.IsVisible)
                {
                    var mainWindow = Application.Current.MainWindow;
                    // Centers the popup over the main window, using the main window's Width/Height
                    // and this window's fixed size, which holds before it is first shown.
                    this.Left = mainWindow.Left + ((mainWindow.Width - this.Width) / 2);
                    this.Top = mainWindow.Top + ((mainWindow.Height - this.Height) / 2);
                    this.Show();
                }
                else if (arg.Dispose)
                {
                    this.canClose = true;
                    Ea.GetEvent<WaitingWindowEvent>().Unsubscribe(this.WaitingWindowEventMethod);
                    this.Close();
                }
                else
                {
                    this.Hide();
                }
            }
        }

        public IEventAggregator Ea { get; set; }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Abort();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing a visible popup, for example from the title bar, counts as an abort; a
            // Dispose message does not.
            if (this.IsVisible && !this.canClose) {
                Abort();
            }
            e.Cancel = !this.canClose;
        }
        /// <summary>
        /// Reports back on the same WaitingWindowEvent with NotifyFromPopup. This window's own
        /// handler only acts on UpdatePopup, so it ignores its own message.
        /// </summary>
        private void Abort()
        {
            this.IsAbort = true;
            this.Ea.GetEvent<WaitingWindowEvent>().Publish(new WaitingWindowArgument
            {
                Direction = WaitingWindowArgument.DirectionType.NotifyFromPopup,
                IsAbort = this.IsAbort
            });
        }
    }
}
