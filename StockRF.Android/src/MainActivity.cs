/*
 * Starts the Android app: it sets up Xamarin.Forms, hooks process-wide crash handlers, initialises
 * configuration, puts a log service and a web service manager built on it into VerticalApp, then
 * loads the shared App with the Android registrations. Crash handlers write Fatal.log in the
 * personal folder, which DisplayCrashReport reads back and can delete. F1 to F4 key presses are
 * forwarded through MessagingCenter, and the back key is swallowed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stockrf.xamarin.android.webservices.managers;
using com.jallarel.dotnet.stocksrf;
using com.jallarel.dotnet.stocksrf.logs;
using com.jallarel.dotnet.stocksrf.spe.quadavik.android;
using PCLAppConfig;
using PCLAppConfig.FileSystemStream;

namespace com.jallarel.dotnet.stockrf.xamarin.android
{
    /// <summary>
    /// Handling screen size and orientation changes here means rotation does not recreate the
    /// activity, so OnCreate does not run again.
    /// </summary>
    [Activity(Label = "StockRF_Xamarin", Icon = "@mipmap/icon", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>
        /// Request code sent with the storage permission request, so the permission result callback
        /// can tell which request it answers.
        /// </summary>
        private int REQUEST_FOLDER_PERMISSION = 1;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Both layout resources must be set before base.OnCreate, which uses them to build the
            // tab bar and toolbar.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;
            base.OnCreate(savedInstanceState);

            // Attached before Forms.Init and LoadApplication so failures in the rest of start-up
            // also reach the crash log.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;

            //Loads Native implementations
            Xamarin.Forms.Forms.Init(this, savedInstanceState);

            ConfigurationManager.Initialise(PortableStream.Current);
            var vApplicationDataPath = Path.Combine(global::Android.OS.Environment.ExternalStorageDirectory.ToString(), Xamarin.Essentials.AppInfo.PackageName);
            VerticalApp.LogService = SetLoggingService();
            VerticalApp.WebServiceServerManager = new WebServiceServerManager(new ManagerSoapServiceServer(), VerticalApp.LogService);

            PlatformInitializer iOSInitializer = new PlatformInitializer();
            LoadApplication(new com.jallarel.dotnet.stocksrf.spe.quadavik.App(iOSInitializer));
        }
        /// <summary>
        /// Returns true below API level 23, where permissions are granted at install, and on later
        /// levels when at least one of the two storage permissions is already granted. Otherwise it
        /// asks for both and returns false, since the user's answer arrives later through the
        /// permission callback.
        /// </summary>
        public Boolean CheckAppPermissions()
        {
            if ((int)Build.VERSION.SdkInt < 23)
            {
                return true;
            }
            else
            {
                if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage) != Android.Content.PM.Permission.Granted
                    && ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadExternalStorage) != Android.Content.PM.Permission.Granted)
                {
                    var permissions = new string[]
                    {
                        Android.Manifest.Permission.ReadExternalStorage,
                        Android.Manifest.Permission.WriteExternalStorage
                    };

                    ActivityCompat.RequestPermissions(this, permissions, REQUEST_FOLDER_PERMISSION);
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// The base handler is not called, so the back key neither finishes the activity nor
        /// navigates back.
        /// </summary>
        public override void OnBackPressed()
        {
        }

        public override bool OnKeyDown(Android.Views.Keycode keyCode, Android.Views.KeyEvent e)
        {
            // F1-F4 go on to the current view model, under the names FunctionKeys gives them.
            if (keyCode < Android.Views.Keycode.F1 || keyCode > Android.Views.Keycode.F4) return base.OnKeyDown(keyCode, e);
            // The message carries the key's enum name, such as "F2"; returning true marks the key
            // as handled.
            Xamarin.Forms.MessagingCenter.Send(keyCode.ToString(), com.jallarel.dotnet.stocksrf.messages.MessageNames.FxKeyPressed);
            return true;
        }

        private ILogService SetLoggingService()
        {
            ILogService logService = new LogService();
            logService.Initialize(Assembly.GetExecutingAssembly());
            return logService;
        }

        static void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
        {
            LogUnhandledException(new Exception(nameof(TaskSchedulerOnUnobservedTaskException), unobservedTaskExceptionEventArgs.Exception));
        }

        static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            // The cast uses as, so a thrown object that is not an Exception gives a wrapper with
            // no inner exception; the wrapper's message names the handler that caught it.
            LogUnhandledException(new Exception(nameof(CurrentDomainOnUnhandledException), unhandledExceptionEventArgs.ExceptionObject as Exception));
        }

        /// <summary>
        /// WriteAllText replaces the file, so Fatal.log holds only the latest crash. Every error
        /// inside is caught and dropped, so logging never throws from inside the crash handlers.
        /// </summary>
        internal static void LogUnhandledException(Exception exception)
        {
            try
            {
                const string errorFileName = "Fatal.log";
                var libraryPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal); // Documents folder
                var errorFilePath = Path.Combine(libraryPath, errorFileName);

                var errorMessage = String.Format("Time: {0}\r\nError: Unhandled Exception\r\n{1}", DateTime.Now, exception.ToString());
                File.WriteAllText(errorFilePath, errorMessage);

                // Log to Android Device Logging.
                Android.Util.Log.Error("Crash Report", errorMessage);
            }
            catch
            {
                // just suppress any error logging exceptions
            }
        }
        /// <summary>
        /// Shows the crash report saved after an unhandled exception, if there is one
        /// </summary>
        [Conditional("DEBUG")]
        private void DisplayCrashReport()
        {
            // Calls to this method are kept only in DEBUG builds. The path matches
            // LogUnhandledException, so this shows the report it last wrote; Clear deletes it,
            // while Close leaves it to be shown again.
            const string errorFileName = "Fatal.log";

            var libraryPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            var errorFilePath = Path.Combine(libraryPath, errorFileName);

            if (!File.Exists(errorFilePath))
            {
                return;
            }

            var errorText = File.ReadAllText(errorFilePath);
            new AlertDialog.Builder(this)
                .SetPositiveButton("Clear", (sender, args) =>
                {
                    File.Delete(errorFilePath);
                })
                .SetNegativeButton("Close", (sender, args) =>
                {
                    // User pressed Close.
                })
                .SetMessage(errorText)
                .SetTitle("Crash Report")
                .Show();
        }
    }
}
