/*
 * Adds dialog helpers to Prism's IDialogService that open named dialogs, passing a title and a
 * message as dialog parameters. The show methods build the parameters and open an information,
 * warning, error or alert dialog without waiting for a result. Overloads that take only a message
 * look up a default title from the Common resources in the configured language. The question
 * helpers wrap the callback form of ShowDialog in a TaskCompletionSource. The call is started on
 * the caller's scheduler, and the task completes when the dialog closes, with a value read from
 * the dialog's returned parameters.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.dialogs.viewmodels;
using Prism.Services.Dialogs;

namespace com.jallarel.dotnet.stocksrf.dialogs
{
    public static class DialogServiceExtension
		{
		/// <summary>
		/// Names passed to ShowDialog to choose which dialog opens; information, warning, error and
		/// question each use their own name.
		/// </summary>
		private static string InformationDialogName = "InformationDialog";
		private static string ErrorDialogName = "ErrorDialog";
		private static string WarningDialogName = "WarningDialog";
		private static string QuestionDialogName = "QuestionDialog";
		/// <summary>
		/// Keys under which the title and message are stored in the DialogParameters sent to every
		/// dialog built by SetTitleAndMessageParameters.
		/// </summary>
		private static string ParameterTitleKey = "title";
		private static string ParameterMessageKey = "message";
		/// <summary>
		/// Keys read from the closing dialog's parameters: a bool for confirm-or-cancel and a
		/// Results value for yes-or-no.
		/// </summary>
		private static string ResultConfirmedKey = "confirmed";
		private static string ResultResultKey = "result";

		public static void ShowInformation(this IDialogService dialogService, string title, string message)
		{
			DialogParameters parameters = SetTitleAndMessageParameters(title, message);

			dialogService.ShowDialog(InformationDialogName, parameters);
		}

		public static void ShowAlert(this IDialogService dialogService, string message)
		{

			// Builds the parameters inline with literal keys and a fixed title, then opens the
			// dialog named DemoDialog.
			DialogParameters parameters = new DialogParameters
			{
				{ "title", "Alert" },
				{ "message", message }
			};

			dialogService.ShowDialog("DemoDialog", parameters);

		}

		public static void ShowInformation(this IDialogService dialogService, string message)
		{
			// The title is the "Information" entry of the Common resources for
			// Config.SelectedLanguage.
			ShowInformation(dialogService, translations.Common.ResourceManager.GetString("Information", Config.SelectedLanguage), message);
		}

		public static void ShowWarning(this IDialogService dialogService, string title, string message)
		{
			DialogParameters parameters = SetTitleAndMessageParameters(title, message);

			dialogService.ShowDialog(WarningDialogName, parameters);
		}

		public static void ShowWarning(this IDialogService dialogService, string message)
		{
			ShowWarning(dialogService, translations.Common.ResourceManager.GetString("Warning", Config.SelectedLanguage), message);
		}

		public static void ShowError(this IDialogService dialogService, string title, string message)
		{
			DialogParameters parameters = SetTitleAndMessageParameters(title, message);

			dialogService.ShowDialog(ErrorDialogName, parameters);
		}

		public static void ShowError(this IDialogService dialogService, string message)
		{
			ShowError(dialogService, translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), message);
		}

		public static Task<bool> AskConfirmOrCancelAsync(this IDialogService dialogService, string title, string message)
		{
			// The returned task completes only when the dialog's close callback runs, not when
			// ShowDialog returns.
			var tcs = new TaskCompletionSource<bool>();
			// Running on the caller's scheduler keeps ShowDialog on the UI thread when called from
			// it; with no synchronization context the delegate runs on the thread pool.
			Task.Factory.StartNew(()=>
			{
				try
				{
					DialogParameters parameters = SetTitleAndMessageParameters(title, message);

					dialogService.ShowDialog(QuestionDialogName, parameters, (result) =>
					{
						tcs.SetResult(result.Parameters.GetValue<bool>(ResultConfirmedKey));
					});
				}
				catch (Exception ex)
				{
					// An exception while building parameters or opening the dialog faults the
					// returned task instead of being lost inside the started delegate.
					tcs.TrySetException(ex);
				}
			}, CancellationToken.None, TaskCreationOptions.None, CallerScheduler());

			return tcs.Task;

		}

		public static Task<bool> AskConfirmOrCancelAsync(this IDialogService dialogService, string message)
		{
			return AskConfirmOrCancelAsync(dialogService, translations.Common.ResourceManager.GetString("Question", Config.SelectedLanguage), message);
		}

		public static Task<DialogViewModel.Results> AskYesOrNoAsync(this IDialogService dialogService, string title, string message)
		{
			var tcs = new TaskCompletionSource<DialogViewModel.Results>();
			Task.Factory.StartNew(()=>
			{
				try
				{
					DialogParameters parameters = SetTitleAndMessageParameters(title, message);

					dialogService.ShowDialog(QuestionDialogName, parameters, (result) =>
					{
						// Uses the same question dialog as AskConfirmOrCancelAsync, but reads the
						// result key as a Results value instead of the confirmed flag.
						tcs.SetResult(result.Parameters.GetValue<DialogViewModel.Results>(ResultResultKey));
					});
				}
				catch (Exception ex)
				{
					tcs.TrySetException(ex);
				}
			}, CancellationToken.None, TaskCreationOptions.None, CallerScheduler());

			return tcs.Task;
		}

		public static Task<bool> ConfirmAsync(this IDialogService dialogService, string message)
		{
			var tcs = new TaskCompletionSource<bool>();
			Task.Factory.StartNew(()=>
			{
				try
				{
					// The title is the fixed string given here, not a localized resource.
					DialogParameters parameters = SetTitleAndMessageParameters("titre", message);

					dialogService.ShowDialog(QuestionDialogName, parameters, (result) =>
					{
						tcs.SetResult(result.Parameters.GetValue<bool>(ResultConfirmedKey));
					});
				}
				catch (Exception ex)
				{
					tcs.TrySetException(ex);
				}

			}, CancellationToken.None, TaskCreationOptions.None, CallerScheduler());


			return tcs.Task;
		}

		public static Task<DialogViewModel.Results> AskYesOrNoAsync(this IDialogService dialogService, string message)
		{
			return AskYesOrNoAsync(dialogService, translations.Common.ResourceManager.GetString("Question", Config.SelectedLanguage), message);
		}

		private static TaskScheduler CallerScheduler()
		{
			// FromCurrentSynchronizationContext needs a current context, so the default scheduler
			// is the fallback when none is set.
			return SynchronizationContext.Current != null
				? TaskScheduler.FromCurrentSynchronizationContext()
				: TaskScheduler.Default;
		}

		static DialogParameters SetTitleAndMessageParameters(string title, string message)
			{
				// A new collection is built on each call, so no parameters are shared between
				// dialogs.
				DialogParameters parameters = new DialogParameters();
				parameters.Add(ParameterTitleKey, title);
				parameters.Add(ParameterMessageKey, message);
				return parameters;
			}
		}
}
