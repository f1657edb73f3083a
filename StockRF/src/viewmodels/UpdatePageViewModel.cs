/*
 * Drives the application update screen. On navigation it takes an IUpdateService from the
 * navigation parameters and shows the current version; if the service reports a newer one, it
 * downloads it with progress reporting, installs it when the download succeeds, and then navigates
 * back. Commands and OnNavigatedTo run their work through the ViewModelBase ExecuteTask helpers,
 * which clear CanNavigate for the duration of the work. Both commands observe CanNavigate, so they
 * are disabled while any of that work runs. Download and install errors are shown in dialogs and
 * not rethrown.
 */
using Prism.Commands;
using Prism.Common;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.translations;
using com.jallarel.dotnet.stockrf.webservices.exceptions;
using System.Threading;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using PCLAppConfig;
using com.jallarel.dotnet.stocksrf.models;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    public class UpdatePageViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Treated as a fraction by SetProgressString, which multiplies it by 100 for display.
        /// </summary>
        protected float _progressPercent;
        protected string _progressString;
        protected string _updateMessage;
        protected bool _isDownloading;
        protected IUpdateService _updateService;

        #endregion
        #region Properties

        public virtual string ProgressString
        {
            get { return _progressString; }
            set { SetProperty(ref _progressString, value); }
        }

        public virtual float ProgressPercent
        {
            get { return _progressPercent; }
            set { SetProperty(ref _progressPercent, value); }
        }

        public virtual bool IsDownloading
        {
            get { return _isDownloading; }
            set { SetProperty(ref _isDownloading, value); }
        }

        public virtual string UpdateMessage
        {
            get { return _updateMessage; }
            set { SetProperty(ref _updateMessage, value); }
        }

        public ICommand StartDownloadCommand { get; protected set; }
        public ICommand EndCommand { get; protected set; }
        #endregion

        #region Constructor

        public UpdatePageViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            Title = "Téléchargement StockRF";
            // ObservesCanExecute re-queries CanExecute whenever CanNavigate raises
            // PropertyChanged, so buttons disable as soon as SetNavigationBusy runs.
            StartDownloadCommand = new DelegateCommand(DoStartDownloadCommand).ObservesCanExecute(() => CanNavigate);
            EndCommand = new DelegateCommand(DoEndCommand).ObservesCanExecute(() => CanNavigate);
        }

        #endregion

        #region Methods

        /// <summary>
        /// async void fits DelegateCommand's Action; exceptions from the task are caught and shown
        /// inside ExecuteTask.
        /// </summary>
        public async void DoStartDownloadCommand()
        {
            await ExecuteTask(TryToDownloadNewVersion);
        }

        public async void DoEndCommand()
        {
            await ExecuteTask(NavigateBackToLogin);
        }

        protected virtual async Task NavigateBackToLogin()
        {
            // Navigates back with an empty parameter set.
            NavigationParameters paramsReload = new NavigationParameters();
            await NavigationService.GoBackAsync(paramsReload);
        }

        /// <summary>
        /// The base OnNavigatedTo is not called, but ExecuteTaskWithParameters restarts
        /// VerticalApp.IdleService in its finally block; this catch handles anything that escapes
        /// that wrapper.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                await ExecuteTaskWithParameters(DoInitialize, parameters);
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(TranslateCommon("Error"), ex.Message, TranslateCommon("OK"));
            }
        }

        /// <summary>
        /// Order matters: SetProperties must run first because every later step dereferences
        /// _updateService. Because download and install failures are caught below, navigation back
        /// still happens after them; an exception from the version check skips it and is shown by
        /// the wrapper.
        /// </summary>
        public virtual async Task DoInitialize(INavigationParameters parameters)
        {
            await Task.Run(() => { SetProperties(parameters); });
            UpdateMessage = _updateService.CurrentApplicationFile.FullVersion;
            var isNewVersionToInstall = await CheckNewVersionToInstall();
            if (isNewVersionToInstall)
            {
                // Example: current "1.2" and last "1.3" give the message "1.2 => 1.3".
                UpdateMessage += " => " + _updateService.LastApplicationFile.FullVersion;
                var isDownloadSuccess = await TryToDownloadNewVersion();
                if (isDownloadSuccess)
                {
                    await TryToInstallNewVersion();
                }
            }
            await NavigateBackToLogin();
        }

        protected virtual void SetProperties(INavigationParameters parameters)
        {
            // When the key is absent, _updateService keeps its previous value.
            if (parameters.ContainsKey(UpdateService.UpdateServiceKey))
            {
                _updateService = parameters.GetValue<IUpdateService>(UpdateService.UpdateServiceKey);
            }
        }

        protected virtual async Task<bool> CheckNewVersionToInstall()
        {
            var isNewVersionToInstall = false;
            // IsNewVersionAvailable runs on a thread-pool thread, and its result is read after the
            // await completes.
            await Task.Run(() => { isNewVersionToInstall = _updateService.IsNewVersionAvailable(_updateService.CurrentApplicationFile); });
            return isNewVersionToInstall;
        }

        /// <summary>
        /// Returns false only when DownloadUpdate throws, which also skips installation in
        /// DoInitialize.
        /// </summary>
        protected virtual async Task<bool> TryToDownloadNewVersion()
        {
            var isSuccess = true;
            try
            {
                // Progress<T> captures the synchronization context at construction, so
                // ReportProgress callbacks are posted to the thread that created it.
                var progress = new Progress<DownloadBytesProgress>(ReportProgress);
                var progressDouble = new Progress<float>(ReportProgress);
                var cts = new CancellationTokenSource();
                IsDownloading = true;
                await _updateService.DownloadUpdate(progress);
            }
            catch(Exception ex)
            {
                isSuccess = false;
                await PageDialogService.DisplayAlertAsync("Erreur de téléchargement", ex.Message, TranslateCommon("OK"));
            }
            finally
            {
                // Runs on both success and failure, so the downloading indicator is always
                // cleared.
                IsDownloading = false;
            }
            return isSuccess;
        }

        /// <summary>
        /// This overload updates only ProgressPercent and leaves ProgressString as it was.
        /// </summary>
        protected virtual void ReportProgress(float value)
        {
            ProgressPercent = value;
        }

        protected virtual void ReportProgress(DownloadBytesProgress value)
        {
            ProgressPercent = value.PercentComplete;
            SetProgressString();
        }

        /// <summary>
        /// Errors are displayed and swallowed, so DoInitialize continues to NavigateBackToLogin.
        /// </summary>
        protected virtual async Task TryToInstallNewVersion()
        {
            try
            {
                await  _updateService.InstallUpdate();
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync("Erreur de mise à jour", ex.Message, TranslateCommon("OK"));
            }
        }

        protected virtual void SetProgressString()
        {
            float newValue = ProgressPercent * 100;
            // Example: 0.425 becomes 42.5, shown as "42.5 %"; 1 becomes "100 %".
            ProgressString = newValue.ToString("0.#") + " %";
        }
        #endregion
    }
}
