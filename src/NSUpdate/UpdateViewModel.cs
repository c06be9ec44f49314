/*
 * View model for the update dialog that reaches the updater only through the event aggregator. It
 * publishes UpdaterTaskRequestEvent messages stamped with its own random token and reacts to
 * UpdaterStateEvent results. The constructor subscribes first, builds the four commands and then
 * requests an update check, whose result fills NewestVersion and UpdateEnabled. Results for
 * changes and for a failed connection are handled only when they carry this instance's token,
 * while availability and readiness results are applied whatever their token. The changes text is
 * read directly from FtpUpdater.Instance, not from the event argument.
 */
using System;
using System.Windows;
using System.Windows.Input;
using mset.NSChangesWindow;
using mset.NSEventAggregator;
using mset.NSEventAggregator.Arguments;
using mset.NSFtpUpdater;
using static mset.NSFtpUpdater.FtpUpdater;
using mset.NSRelayCommand;
using mset.NSViewModelBase;
using Prism.Events;

namespace mset.NSUpdate
{
    public class UpdateViewModel : ViewModelBase
    {
        private IEventAggregator _ea;
        /// <summary>
        /// A random GUID string, fixed for the object's lifetime, that tags each request so that
        /// results can be matched back to this instance.
        /// </summary>
        private string Uid = "";
        private string newestVersion = "not available";
        private bool updateEnabled = true;
        /// <summary>
        /// Holds the last changes dialog opened by ChangesCommandExecute; it stays referenced after
        /// that dialog closes.
        /// </summary>
        private ChangesWindow changesWindow = null;

        public UpdateViewModel(IEventAggregator ea)
        {
            Uid = Guid.NewGuid().ToString();
            this._ea = ea;
            // Subscribing before the CHECK_UPDATE request below means a result raised while that
            // request is being published still reaches the handler.
            this._ea.GetEvent<UpdaterStateEvent>().Subscribe(this.OnUpdaterStateEvent);
            this.CreateChangesCommand();
            this.CreateUpdateCommand();
            this.CreateCancelCommand();
            this.CreateRunUpdateCommand();
            this._ea.GetEvent<UpdaterTaskRequestEvent>().Publish(new UpdaterTaskRequestArg
            {
                Token = this.Uid,
                Task = FtpUpdaterTask.CHECK_UPDATE
            });
        }
        public string NewestVersion
        {
            get
            {
                return newestVersion ;
            }
            set
            {
                Console.WriteLine("Ustawiam nową wartość 'NewestVersion' na: "+value);
                newestVersion = value;
                NotifyPropertyChanged("NewestVersion");
            }
        }
        public bool UpdateEnabled
        {
            get
            {
                return updateEnabled;
            }
            set
            {
                updateEnabled = value;
                NotifyPropertyChanged("UpdateEnabled");
            }
        }
        public string Version { get; set; }

        private void OnUpdaterStateEvent(UpdaterStateArg arg)
        {
            switch (arg.Result)
            {
                case FtpUpdaterResult.CHANGES_READY:
                    if (arg.Token.Equals(this.Uid))
                    {
                        // changesWindow is only set once ChangesCommandExecute has run. Before that,
                        // the changes text is not refreshed.
                        if (this.changesWindow != null)
                        {
                            this.changesWindow.Text.Clear();
                            this.changesWindow.Text.AppendText(FtpUpdater.Instance.GetChangesContent());
                        }
                    }
                    break;
                case FtpUpdaterResult.UPDATE_AVAILABLE:
                    // UPDATE_AVAILABLE and NO_UPDATE_AVAILABLE are not checked against the token,
                    // so a check started by another requester also updates this view.
                    this.NewestVersion = FtpUpdater.Instance.NewestVersion;
                    this.UpdateEnabled = true;
                    break;
                case FtpUpdaterResult.NO_UPDATE_AVAILABLE:
                    this.NewestVersion = FtpUpdater.Instance.NewestVersion;
                    this.UpdateEnabled = false;
                    break;
                // UPDATE_READY re-enables the run command and shows a modal message box, again for
                // any token.
                case FtpUpdaterResult.UPDATE_READY:
                    this.UpdateEnabled = true;
                    MessageBox.Show("Aktualizacja gotowa do zainstalowania");
                    break;
                case FtpUpdaterResult.NO_CONNECTED:
                    if (arg.Token.Equals(this.Uid))
                    {
                        UpdateServerNotAvailableForm notAvailableForm = new UpdateServerNotAvailableForm();
                        notAvailableForm.ShowDialog();
                    }
                    break;
                default:
                    break;
            }
        }

        public ICommand UpdateCommand { get; internal set; }
        private bool CanUpdateCommand(object obj)
        {
            return true;
        }

        private void CreateUpdateCommand()
        {
            UpdateCommand = new RelayCommand(UpdateCommandExecute, CanUpdateCommand);
        }

        /// <summary>
        /// Sends the same INSTALL_UPDATE request as RunUpdateCommand, but this command can always
        /// execute.
        /// </summary>
        public void UpdateCommandExecute(object device)
        {
            this._ea.GetEvent<UpdaterTaskRequestEvent>().Publish(new UpdaterTaskRequestArg
            {
                Token = this.Uid,
                Task = FtpUpdaterTask.INSTALL_UPDATE
            });
        }
        public ICommand ChangesCommand { get; internal set; }
        private bool CanChangesCommand(object obj)
        {
            return true;
        }

        private void CreateChangesCommand()
        {
            ChangesCommand = new RelayCommand(ChangesCommandExecute, CanChangesCommand);
        }

        /// <summary>
        /// Publishes GET_CHANGES, then opens the dialog pre-filled with whatever GetChangesContent
        /// holds at that moment. ShowDialog blocks here, and a CHANGES_READY result that arrives
        /// meanwhile replaces the text through OnUpdaterStateEvent.
        /// </summary>
        public void ChangesCommandExecute(object device)
        {
            this._ea.GetEvent<UpdaterTaskRequestEvent>().Publish(new UpdaterTaskRequestArg
            {
                Token = this.Uid,
                Task = FtpUpdaterTask.GET_CHANGES
            });
            this.changesWindow = new ChangesWindow();
            changesWindow.Text.Clear();
            changesWindow.Text.AppendText(FtpUpdater.Instance.GetChangesContent());
            changesWindow.ShowDialog();
        }
        public ICommand RunUpdateCommand { get; internal set; }
        private bool CanRunUpdateCommand(object obj)
        {
            // Reads the backing field, so it follows UpdateEnabled, which the update-check results
            // set.
            return this.updateEnabled;
        }

        private void CreateRunUpdateCommand()
        {
            RunUpdateCommand = new RelayCommand(RunUpdateCommandExecute, CanRunUpdateCommand);
        }

        public void RunUpdateCommandExecute(object device)
        {
            this._ea.GetEvent<UpdaterTaskRequestEvent>().Publish(new UpdaterTaskRequestArg
            {
                Token = this.Uid,
                Task = FtpUpdaterTask.INSTALL_UPDATE
            });
        }


        public ICommand CancelCommand { get; internal set; }
        private bool CanCancelCommand(object obj)
        {
            return true;
        }

        private void CreateCancelCommand()
        {
            CancelCommand = new RelayCommand(CancelCommandExecute, CanCancelCommand);
        }

        /// <summary>
        /// Expects the command parameter to be the UpdateWindow itself; a parameter of another type
        /// makes the cast throw, and null makes the Close call throw.
        /// </summary>
        public void CancelCommandExecute(object device)
        {
            ((UpdateWindow)device).Close();
        }
    }
}
