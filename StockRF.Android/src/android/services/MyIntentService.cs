/*
 * Android intent service that, for each intent it handles, sends a local broadcast with action
 * "test" carrying the text "My message" under the "title" extra.
 */
using System;

using Android.Content;
using Android.App;
using AndroidX.LocalBroadcastManager.Content;

namespace com.jallarel.dotnet.stockrf.xamarin.android.android.services
{
    [Service]
    [IntentFilter(new String[] { "com.jallarel.dotnet.stockrf.xamarin.android.android.services.MyIntentService" })]
    public class MyIntentService : IntentService
    {
        protected override void OnHandleIntent(Intent intent)
        {
            this.SendBroadcast("My message");
        }

        void SendBroadcast(string message)
        {
            Intent local = new Intent("test");
            local.PutExtra("title", message);

            // LocalBroadcastManager delivers only to receivers registered inside this app's
            // process, not to other apps.
            LocalBroadcastManager.GetInstance(this).SendBroadcast(local);
        }
    }
}
