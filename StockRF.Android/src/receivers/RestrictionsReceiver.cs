/*
 * Declares a broadcast receiver that the manifest attributes register for the system broadcast
 * sent when this app's application restrictions change. Exported = false means other apps cannot
 * send it intents.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.LocalBroadcastManager.Content;
using Xamarin.Essentials;

namespace com.jallarel.dotnet.stockrf.xamarin.android.receivers
{
    [BroadcastReceiver(Enabled = true, Exported = false)]
    [IntentFilter(new[] { "android.intent.action.APPLICATION_RESTRICTIONS_CHANGED" }, Categories = new[] { "android.intent.category.DEFAULT" })]
    public class RestrictionsReceiver : BroadcastReceiver
    {

        public override void OnReceive(Context context, Intent intent)
        {
        }
    }
}
