using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;

using FluentFTP;
using Prism.Events;

using mset.NSEventAggregator;
using mset.NSEventAggregator.Arguments;
using mset.NSProgramVersion;

namespace mset.NSFtpUpdater
{

	/// <summary>
	/// Class for updating the application using FTP.
	/// </summary>
	internal class FtpUpdater
	{
		/// <summary>
		/// Updater task for backgroundWorker
		/// </summary>
		public enum FtpUpdaterTask
		{
			CHECK_UPDATE,   // 0
			INSTALL_UPDATE, // 1
            GET_CHANGES,    // 2
		}

		/// <summary>
		/// The result for backgroundWorker
		/// </summary>
		public enum FtpUpdaterResult
		{
			OK,
			CONNECTED,
			NO_CONNECTED,
			NO_UPDATE_AVAILABLE,
			UPDATE_AVAILABLE,
			UPDATE_READY,
            INVALID_TASK,
            CHANGES_READY,
            CHANGES_NOT_AVAILABLE,
        }

		/// <summary>
		/// FTP Connection variables
		/// </summary>
		private FtpClient ftp = new FtpClient();
		/// <summary>
		/// Reads the MSET_UPDATE_SERVER environment variable once, when the instance is created,
		/// and falls back to the fixed host when it is unset.
		/// </summary>
		private readonly string server = Environment.GetEnvironmentVariable("MSET_UPDATE_SERVER") ?? "updates.example";
		private readonly string path = "/mset/";
		private readonly string login = "anonymous";
		private readonly string password = "";
        
        private string changeFileContent = "";

        /// <summary>
        /// Token of the task now running. It is echoed in every published result so that
        /// subscribers can match results to their own requests.
        /// </summary>
        string activeToken = "";
		private IEventAggregator _ea = MyEa.Instance;

		/// <summary>
		/// BackgroundWorker running the updater tasks
		/// </summary>
		BackgroundWorker backgroundWorker1 = new BackgroundWorker();

		/// <summary>
		/// No task requests are received until this subscribes the handler.
		/// </summary>
		public void SetEventAggregator()
		{
			_ea.GetEvent<UpdaterTaskRequestEvent>().Subscribe(OnUpdaterTaskRequestEvent);
		}

		private void OnUpdaterTaskRequestEvent(UpdaterTaskRequestArg arg)
		{
			// A request that arrives while a task is running is dropped without any reply, so
			// activeToken stays bound to the running task.
			if (backgroundWorker1.IsBusy)
				return;
			if(string.IsNullOrEmpty(arg.Token))
			{
				activeToken = "";
			}
			else
			{
				activeToken = arg.Token;
			}

			switch(arg.Task)
			{
				case FtpUpdaterTask.CHECK_UPDATE:
				{
					backgroundWorker1.RunWorkerAsync(FtpUpdaterTask.CHECK_UPDATE);
					break;
				}
				case FtpUpdaterTask.INSTALL_UPDATE:
				{
					backgroundWorker1.RunWorkerAsync(FtpUpdaterTask.INSTALL_UPDATE);
					break;
				}
				case FtpUpdaterTask.GET_CHANGES:
				{
					backgroundWorker1.RunWorkerAsync(FtpUpdaterTask.GET_CHANGES);
					break;
				}
				// Unknown tasks are answered at once on the calling thread and never reach the
				// worker.
				default:
				{
					_ea.GetEvent<UpdaterStateEvent>().Publish(new UpdaterStateArg{ Token = activeToken, Result = FtpUpdaterResult.INVALID_TASK });
					break;
				}
			}			
		}

		/// <summary>
		/// Content is loaded lazily. An empty changes file leaves the content empty, so it is read
		/// again on every call.
		/// </summary>
		internal string GetChangesContent()
		{
			if(string.IsNullOrEmpty(changeFileContent))
			{
				LoadLocalChangesFile();
			}

			return changeFileContent;
		}

		public string NewestVersion { get; set; }

		/// <summary>
		/// Reads changes.txt from the working directory and joins its lines with "\n", including
		/// one after the last line. A missing file is created empty and a placeholder text is
		/// returned.
		/// </summary>
		private void LoadLocalChangesFile()
		{
			string fileName = "changes.txt";
			string str = "";
			changeFileContent = "";
			if(System.IO.File.Exists(fileName) == false)
			{
				System.IO.FileStream fs = System.IO.File.Create(fileName);
				fs.Close();
				changeFileContent = "File is not available";
				return;
			}

			using(System.IO.StreamReader file = System.IO.File.OpenText(fileName))
			{
				string s = "";
				while((s = file.ReadLine()) != null)
				{
					str = str + s + "\n";
					Console.WriteLine(s);
				}
			}

			changeFileContent = str;
		}

		/// <summary> 
		/// Method to check that file for updates is available
		/// </summary> 
		/// <returns name="FtpUpdaterResult"></returns>

		public FtpUpdaterResult GetChangesFile()
		{
			// The local copy is loaded first, so the content is still filled when the connection
			// or the download fails.
			LoadLocalChangesFile();
			if(Connect() != FtpUpdaterResult.CONNECTED)
			{
				return FtpUpdaterResult.NO_CONNECTED;
			}

			string fileName = "changes.txt";
			string str = "";
			FtpStatus status = FtpStatus.Failed;
			if(ftp.FileExists(path + "changes.txt"))
			{
				status = ftp.DownloadFile("changes.txt", path + "changes.txt");
			}
			if(status == FtpStatus.Success)
			{
				using(System.IO.StreamReader file = System.IO.File.OpenText(fileName))
				{
					string s = "";
					while((s = file.ReadLine()) != null)
					{
						str = str + s + "\n";
						Console.WriteLine(s);
					}
				}
				changeFileContent = str;
			}

			Disconnect();
			// CHANGES_READY is also returned when the remote file is absent or the download fails.
			// In that case the content is the local copy.
			return FtpUpdaterResult.CHANGES_READY;
		}

		/// <summary> 
		/// Method to connectiong to FTP
		/// </summary> 
		/// <returns name="FtpUpdaterResult"></returns>

		private FtpUpdaterResult Connect()
		{
			// An already connected client is replaced, so each task starts on a fresh connection.
			if(ftp != null && ftp.IsConnected)
			{
				ftp.Disconnect();
				ftp = null;
				ftp = new FtpClient();
			}

			ftp.Host = this.server;
			ftp.Credentials.UserName = this.login;
			ftp.Credentials.Password = this.password;
			//try connect to FTP
			try
			{			
				// Only these three exception types become NO_CONNECTED here. Any other exception
				// reaches the worker, and RunWorkerCompleted reports it as NO_CONNECTED.
				ftp.Connect();
			}
			catch(ObjectDisposedException)
			{
				return FtpUpdaterResult.NO_CONNECTED;
			}
			catch(System.Net.Sockets.SocketException)
			{
				return FtpUpdaterResult.NO_CONNECTED;
			}
			catch(AggregateException)
			{
				return FtpUpdaterResult.NO_CONNECTED;
			}
			if(ftp.IsConnected)
			{
				return FtpUpdaterResult.CONNECTED;
			}
			else
			{
				return FtpUpdaterResult.NO_CONNECTED;
			}
		}

		private void Disconnect()
		{
			if(ftp != null)
			{
				try
				{
					ftp.Disconnect();
				}
				catch(ObjectDisposedException)
				{
				}
			}			
		}

		/// <summary>
		/// Finds the highest versioned setup file in the remote directory. It then either reports
		/// whether that file is newer or downloads and runs it.
		/// </summary>
		public FtpUpdaterResult GetSetupFile(bool onlyCheckIfAvailable)
		{
			//1. Connect to FTP server
			if(Connect() != FtpUpdaterResult.CONNECTED)
			{
				return FtpUpdaterResult.NO_CONNECTED;
			}
			//2. Get information from remote FTP directory
			FtpListItem[] list = ftp.GetListing(path);
			List<string> files = new List<string>();
			string str = "";
			foreach (FtpListItem item in list)
			{
				bool isFile = false;
				long fileLength = 0;
				if (item.Type == FtpFileSystemObjectType.File)
				{
					isFile = true;
					fileLength = ftp.GetFileSize(item.FullName);
				}
				DateTime time = ftp.GetModifiedTime(item.FullName);
				if(isFile)
				{
					str = str + "FILE: " + item.FullName + ", size: " + fileLength + ", time: " + time + "\n";
					files.Add(item.Name);
				}
				else
				{
					str = str + "DIR: " + item.FullName + ", time: " + time + "\n";
				}
			}

			string newestFile = string.Empty;
			int newestVersion = 0;

			//3. Select only setup-files
			foreach(string f in files)
			{
				Console.Write("Badam: " + f);
				if(f.Contains("setup"))
				{
					string[] temp = f.Split('_');
					if(temp.Length == 3)
					{
						temp[2] = temp[2].Substring(0, temp[2].LastIndexOf("."));
						Console.Write(", Wersja pliku: " + temp[2]);
						string numVer = ProgramVersion.PadParts(temp[2].Substring(0, temp[2].LastIndexOf(".")));
						int versionNumber;
						if(int.TryParse (numVer, out versionNumber))
						{
							Console.WriteLine(", Wersja po konwersji: " + versionNumber);
							// Uses >=, so of two files with the same version the later listed one
							// wins.
							if(versionNumber >= newestVersion)
							{
								newestVersion = versionNumber;
								newestFile = f;
								NewestVersion = temp[2].Substring(0, temp[2].LastIndexOf("."));
							}
						}
					}
				}
			}

			bool updateAvailable = false;

			// The local version is padded the same way, so the two numbers are comparable. For
			// example, 1.2.3 becomes 1002003.
			int _version = ProgramVersion.GetCurrentVersionAsInt("3 digits");
			if(newestVersion <= _version)
			{
				updateAvailable = true;
			}

			if(onlyCheckIfAvailable)
			{
				Disconnect();
				files.Clear();
				files = null;
				if(updateAvailable)
				{
					return FtpUpdaterResult.NO_UPDATE_AVAILABLE;
				}
				else
				{
					return FtpUpdaterResult.UPDATE_AVAILABLE;
				}
			}

			//4. Download newest Setup-file from remmote directory to local directory
			Console.WriteLine("Pobieram setup w wersji: " + newestFile);
			// Relative to the working directory. Creating it has no effect when it already exists.
			System.IO.Directory.CreateDirectory("setup");
			FtpStatus status = FtpStatus.Failed;
			if(ftp.FileExists(path + newestFile))
			{
				status = ftp.DownloadFile("setup" + System.IO.Path.DirectorySeparatorChar + newestFile, path + newestFile);
			}
			if(status == FtpStatus.Success)
			{
				Console.WriteLine("Plik pobrano: " + newestFile);
				Process p = new Process();
				p.StartInfo.FileName = "setup" + System.IO.Path.DirectorySeparatorChar + newestFile;
				p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				// The installer is started before the main window closes. The close is sent
				// through the Dispatcher because this code runs on the worker thread.
				p.Start();
				System.Windows.Application.Current.Dispatcher.Invoke(() => System.Windows.Application.Current.MainWindow.Close());
			}
			Disconnect();

			files.Clear();
			files = null;

			// A failed or skipped download is reported as NO_UPDATE_AVAILABLE.
			return status == FtpStatus.Success ? FtpUpdaterResult.UPDATE_READY : FtpUpdaterResult.NO_UPDATE_AVAILABLE;
		}

		/// <summary>
		/// Init backgroundWorker to work asynchronous
		/// </summary>
		private void InitializeBackgroundWorker()
		{
			backgroundWorker1.DoWork +=
				new DoWorkEventHandler(backgroundWorker1_DoWork);
			backgroundWorker1.RunWorkerCompleted +=
				new RunWorkerCompletedEventHandler(
				backgroundWorker1_RunWorkerCompleted);
			backgroundWorker1.ProgressChanged +=
				new ProgressChangedEventHandler(
				backgroundWorker1_ProgressChanged);
		}

		/// <summary>
		/// Create "worker" thread
		/// </summary>
		/// <param name="sender">Interface to "sender" object</param>
		/// <param name="e">Event (start task, etc.)</param>

		private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
		{
			// Get the BackgroundWorker object that raised this event.
			BackgroundWorker worker = sender as BackgroundWorker;
			DoFtpUpdateTask((FtpUpdaterTask)e.Argument, worker, e);
		}

		/// <summary>
		/// Asynchronous method executed when "worker" catch event RunWorkerCompleted 
		/// </summary>
		/// <param name="sender">Interface to "sender" object</param>
		/// <param name="e">Event (start task, etc.)</param>

		private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// First, handle the case where an exception was thrown.
			if(e.Error != null)
			{
				// Any exception thrown by a task is reported as a connection failure. A cancelled
				// run publishes nothing.
				_ea.GetEvent<UpdaterStateEvent>().Publish(new UpdaterStateArg{ Token = activeToken, Result = FtpUpdaterResult.NO_CONNECTED });
			}
			else if(e.Cancelled)
			{
				// Next, handle the case where the user canceled the operation.
				// Note that due to a race condition in the DoWork event handler, the Cancelled
				// flag may not have been set, even though CancelAsync was called.
			}
			else
			{
				// Finally, handle the case where the operation succeeded.
				FtpUpdaterResult result = (FtpUpdaterResult)e.Result;

				_ea.GetEvent<UpdaterStateEvent>().Publish(new UpdaterStateArg{ Token = activeToken, Result = result });
			}
		}

		/// <summary>
		/// Method updating user interface that show progress operation
		/// </summary>
		/// <param name="sender">Interface to "sender" object</param>
		/// <param name="e">Event (start task, etc.)</param>

		private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
		}

		private void DoFtpUpdateTask(FtpUpdaterTask task, BackgroundWorker worker, DoWorkEventArgs e)
		{
			// Assign the result of the computation
			// to the Result property of the DoWorkEventArgs
			// object. This is will be available to the
			// RunWorkerCompleted eventhandler.
			switch(task)
			{
				case FtpUpdaterTask.CHECK_UPDATE:
				{
					e.Result = GetSetupFile(true);
					break;
				}
				case FtpUpdaterTask.INSTALL_UPDATE:
				{
					e.Result = GetSetupFile(false);
					break;
				}
				case FtpUpdaterTask.GET_CHANGES:
				{
					e.Result = GetChangesFile();
					break;
				}
				default:
				{
					// Never reached from OnUpdaterTaskRequestEvent, which passes only the three
					// known tasks.
					e.Result = FtpUpdaterResult.OK;
					break;
				}
			}
		}

        private static FtpUpdater m_oInstance = null;
        private static readonly object m_oPadLock = new object();

        /// <summary>
        /// The instance is created under the lock, and the worker handlers are attached in the same
        /// step, so they are attached exactly once.
        /// </summary>
        public static FtpUpdater Instance
        {
            get
            {
                lock (m_oPadLock)
                {
                    if (null == m_oInstance)
                    {
                        m_oInstance = new FtpUpdater();
						m_oInstance.InitializeBackgroundWorker();
					}
                    return m_oInstance;
                }
            }
        }
    }
}
