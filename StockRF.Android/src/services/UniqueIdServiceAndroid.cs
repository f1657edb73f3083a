/*
 * Returns the device's Settings.Secure ANDROID_ID string as the unique identifier. On Android 8
 * and later this value is scoped per app signing key and user.
 */
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using com.jallarel.dotnet.stocksrf.interfaces;

namespace com.jallarel.dotnet.stockrf.xamarin.android.services
{
    public class UniqueIdServiceAndroid : IUniqueIdService
    {

        public string GetUniqueId()
        {
            string deviceUniqueIdentifier = Settings.Secure.GetString(Application.Context.ContentResolver, Settings.Secure.AndroidId);

            return deviceUniqueIdentifier;
        }

    }
}
