/*
 * Implements IUpdater around an update server address and a current version string; both are set
 * by the constructor and stay publicly settable afterward.
 */
using com.jallarel.dotnet.stocksrf.update.interfaces;

using System;

namespace com.jallarel.dotnet.stockrf.xamarin.android.update
{
    public class ApplicationUpdater : IUpdater
    {
        public string UpdateServer { get; set; }
        public string Version { get; set; }

        /// <summary>
        /// Stores both arguments as given, with no validation.
        /// </summary>
        public ApplicationUpdater(string updateServer, string version)
        {
            UpdateServer = updateServer;
            Version = version;
        }

        public void CheckUpdate()
        {
            throw new NotImplementedException();
        }

        public void GetUpdate()
        {
            throw new NotImplementedException();
        }

        public bool IsUpdateNeeded()
        {
            throw new NotImplementedException();
        }
    }
}
