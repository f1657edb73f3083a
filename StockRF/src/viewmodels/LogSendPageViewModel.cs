/*
 * Lists the *.log files in the documents folder as selectable entries and lets the user send the
 * ticked ones through the file transfer service or delete them after confirming. On navigation,
 * DoInitialize sets default values on the main thread and fills FileList. Each command routes its
 * work through ExecuteTask and is enabled only while CanNavigate is true. Sending runs on a worker
 * task and reports progress into ProgressPercent, UpdateMessage and ProgressString. FileList is
 * shared state: the selection is read from it, and a refresh replaces it.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.translations;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using com.jallarel.dotnet.stockrf.webservices.exceptions;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System.Resources;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.views;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
	public class LogSendPageViewModel : ViewModelBase
	{

		protected IFileTransferService _FileTransfertService;
		protected IFileAccessService _AccessFileService;
		virtual public ICommand EntryFocusedCommand { get; private set; }
		virtual public ICommand SendLogCommand { get; protected set; }
		virtual public ICommand DeleteLogCommand { get; protected set; }
		virtual public ICommand EndCommand { get; protected set; }

		protected int _NumberOfFilesToTransfer;
		virtual public int NumberOfFilesToTransfer
		{
			get { return _NumberOfFilesToTransfer; }
			set { SetProperty(ref _NumberOfFilesToTransfer, value); }
		}

		protected string _DirectoryName;
		virtual public string DirectoryName
		{
			get { return _DirectoryName; }
			set { SetProperty(ref _DirectoryName, value); }
		}

		protected float _ProgressPercent;
		virtual public float ProgressPercent
		{
			get { return _ProgressPercent; }
			set { SetProperty(ref _ProgressPercent, value); }
		}

		protected string _ProgressString;
		virtual public string ProgressString
		{
			get { return _ProgressString; }
			set { SetProperty(ref _ProgressString, value); }
		}

		protected string _UpdateMessage;
		virtual public string UpdateMessage
		{
			get { return _UpdateMessage; }
			set { SetProperty(ref _UpdateMessage, value); }
		}

		protected bool _IsTransfering;
		virtual public bool IsTransfering
		{
			get { return _IsTransfering; }
			set { SetProperty(ref _IsTransfering, value); }
		}

		protected ObservableCollection<SelectableElement<FileInfo>> _FileList;
		virtual public ObservableCollection<SelectableElement<FileInfo>> FileList
		{
			get { return _FileList; }
			set { SetProperty(ref _FileList, value); }
		}

		protected FileInfo _SelectedFile;
		virtual public FileInfo SelectedFile
		{
			get { return _SelectedFile; }
			set { SetProperty(ref _SelectedFile, value); }
		}

		public LogSendPageViewModel(INavigationService navigationService,
									IPageDialogService dialogService,
									IFileAccessService accessFileService,
									IFileTransferService fileTransfertService) : base(navigationService, dialogService)
		{
			Title = "Envoi des logs";

			_FileTransfertService = fileTransfertService;
			_AccessFileService = accessFileService;
			FileList = new ObservableCollection<SelectableElement<FileInfo>>();
			EntryFocusedCommand = new DelegateCommand<object>(DoEntryFocusedCommand);
			// ObservesCanExecute re-evaluates whether the command can run each time CanNavigate
			// raises a change.
			SendLogCommand = new DelegateCommand(DoSendLogCommand).ObservesCanExecute(() => CanNavigate);
			DeleteLogCommand = new DelegateCommand(DoDeleteLogCommand).ObservesCanExecute(() => CanNavigate);
			EndCommand = new DelegateCommand(DoEndCommand).ObservesCanExecute(() => CanNavigate);
		}

		virtual protected void DoEntryFocusedCommand(object obj)
		{
			// The command parameter must be an Entry or null; any other type throws
			// InvalidCastException here.
			SetFocusEntry((Entry)obj);
		}

		/// <summary>
		/// These handlers are async void so they fit DelegateCommand's Action; the actual work is
		/// awaited inside ExecuteTask.
		/// </summary>
		virtual async public void DoSendLogCommand()
		{
			await ExecuteTask(TryToSendSelectedFiles);
		}

		virtual async public void DoDeleteLogCommand()
		{
			await ExecuteTask(TryToDeleteSelectedFiles);
		}

		virtual async public void DoEndCommand()
		{
			await ExecuteTask(NavigateBack);
		}

		virtual protected async Task NavigateBack()
		{
			var navigationParameters = new NavigationParameters();

			await NavigationService.GoBackAsync(navigationParameters);
		}

		override async public void OnNavigatedTo(INavigationParameters parameters)
		{
			try
			{
				// A failure that escapes DoInitialize is logged and shown in an alert titled with
				// the localized NavigationError text.
				await ExecuteTaskWithParameters(DoInitialize, parameters);
			}
			catch (Exception ex)
			{
				LogException(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex);
				await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
			}
		}

		virtual public async Task DoInitialize(INavigationParameters parameters)
		{
			try
			{
				await Device.InvokeOnMainThreadAsync(() =>
				{
					// Runs on the main thread, so the property changes are raised where bound
					// views can observe them.
					SetProperties(parameters);
				});
			}
			catch (Exception ex)
			{
				LogException(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex);
				await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
			}
		}

		virtual protected void SetProperties(INavigationParameters parameters)
		{
			// DirectoryName is the target directory passed to SendFile for every sent file.
			NumberOfFilesToTransfer = 3;
			DirectoryName = "tmp";
			UpdateMessage = "...";

			RefreshFileList();
		}

		virtual protected void RefreshFileList()
		{
			// GetFiles builds new wrapper objects, so selection state held by the old entries is
			// not carried over.
			FileList = GetFiles();
		}

		virtual protected async Task TryToSendSelectedFiles()
		{
			try
			{
				LogInfo("Envoi des fichiers Log à X3");
				// The flush runs after the info entry above and before any file is read for
				// sending.
				LogService.Flush();
				await SendSelectedFiles();
			}
			catch (Exception ex)
			{
				// Any failure, including one rethrown by SendSelectedFiles, ends here as an alert
				// showing the exception message.
				await PageDialogService.DisplayAlertAsync("Erreur en transfert des fichiers logs", ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
			}
		}

		virtual protected async Task TryToDeleteSelectedFiles()
		{
			try
			{
				// Files are deleted and the list reloaded only when the user picks the Yes button.
				// Reloading removes the deleted files from the view.
				if (await IsDeleteConfirmed())
				{
					DeleteSelectedFiles();

					RefreshFileList();
				}
			}
			catch (Exception)
			{
				// The exception's own message is not shown; the user sees a fixed text.
				await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), "Erreur en suppression des fichiers", Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
			}
		}

		virtual protected async Task ExportSelectedFiles()
		{
			await Task.Run(() =>
			{
				// GetSelectedFiles is a lazy query, so the selection is read inside the worker
				// task when ExportFiles enumerates it.
				_AccessFileService.ExportFiles(GetExportPath(), GetSelectedFiles());
			});
		}

		virtual protected async Task SendSelectedFiles()
		{
			// Progress<T> posts each report to the synchronization context captured here.
			// ReportProgress therefore runs there rather than on the worker task.
			var progressReporter = new Progress<DownloadBytesProgress>(ReportProgress);

			try
			{
				await Task.Run(() =>
				{
					// Files are sent one at a time in list order. An exception stops the loop, so
					// the remaining selected files are not sent.
					foreach (var file in GetSelectedFiles())
					{
						LogInfo("Envoi fichier: " + file.Name);

						_FileTransfertService.SendFile(file, DirectoryName, progressReporter);
					}
				});
			}
			catch (CodeRetourNonNullWebServiceException ws)
			{
				LogException("Erreur envoi log+" + ws.Message, ws);
				((IProgress<DownloadBytesProgress>)progressReporter).Report(new DownloadBytesProgress(string.Empty, 0, 1));
				// The exception goes back to TryToSendSelectedFiles, which shows the alert.
				throw ws;
			}
			catch (Exception ex)
			{
				LogException("Erreur envoi log", ex);
				((IProgress<DownloadBytesProgress>)progressReporter).Report(new DownloadBytesProgress(string.Empty, 0, 1));
				// As above, the caller shows the alert for any other exception.
				throw ex;
			}
		}

		virtual protected void ReportProgress(DownloadBytesProgress value)
		{
			// Each report overwrites the displayed file name and percentage, then rebuilds the
			// text form.
			ProgressPercent = value.PercentComplete;
			UpdateMessage = value.Filename;
			SetProgressString();
		}

		virtual protected void SetProgressString()
		{
			// The value is treated as a fraction. For example, 0.4567 becomes 45.67 and is
			// formatted with "0.#" as "45.7 %", and 0.5 gives "50 %". The current culture decides
			// the decimal separator.
			var percentComplete = ProgressPercent * 100;
			ProgressString = percentComplete.ToString("0.#") + " %";
		}

		virtual protected ObservableCollection<SelectableElement<FileInfo>> GetFiles()
		{
			string path = GetLogPath();

			// Only files matching *.log are offered. What GetFileList returns for this pattern
			// decides whether subfolders are included.
			string searchPattern = "*.log";

			return new ObservableCollection<SelectableElement<FileInfo>>(_FileTransfertService.GetFileList(path, searchPattern).Select(f => new SelectableElement<FileInfo> { Element = f }));
		}

		virtual protected string GetLogPath()
		{
			// Both the log and export paths resolve to the documents folder. They are virtual so a
			// derived page can point elsewhere.
			return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
		}

		virtual protected string GetExportPath()
		{
			return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
		}

		protected IEnumerable<FileInfo> GetSelectedFiles()
		{ 
			// This is evaluated on each enumeration against whatever FileList holds at that
			// moment.
			return FileList.Where(s => s.IsSelected).Select(s => s.Element); 
		}

		virtual protected Task<bool> IsDeleteConfirmed()
		{
			// The task returns true when the Yes button is pressed and false for No.
			return PageDialogService.DisplayAlertAsync(string.Empty, "Effacer les fichiers logs sélectionnés ?", Common.ResourceManager.GetString("Yes", Config.SelectedLanguage), Common.ResourceManager.GetString("No", Config.SelectedLanguage));
		}

		virtual protected void DeleteSelectedFiles()
		{
			try
			{
				_FileTransfertService.DeleteFiles(GetSelectedFiles());
			}
			catch (Exception ex)
			{
				LogException("Erreur suppression fichier log", ex);
				// The exception is rethrown, so TryToDeleteSelectedFiles skips the refresh and
				// shows its error alert.
				throw ex;
			}
		}
	}
}
