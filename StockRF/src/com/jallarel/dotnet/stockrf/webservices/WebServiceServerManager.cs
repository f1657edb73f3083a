/*
 * Wraps an IManagerSoapServices with logging. Initialize passes the access straight through.
 * Execute logs the call name and parameters, runs the call, logs the raw result, and returns the
 * same WebService instance it received. ExecuteWithoutLog skips all logging.
 */
using System;
using com.jallarel.dotnet.stockrf.webservices.interfaces;
using com.jallarel.dotnet.stocksrf.logs;

namespace com.jallarel.dotnet.stockrf.webservices
{
    /// <summary>
    /// The app's entry to the server: logs each call and hands it on to the platform's SOAP manager.
    /// </summary>
    public class WebServiceServerManager
    {
        private readonly IManagerSoapServices _Manager;
        private readonly ILogService _Log;

        public WebServiceServerManager(IManagerSoapServices manager, ILogService log)
        {
            _Manager = manager;
            _Log = log;
        }

        public void Initialize(WebServiceAccess access)
        {
            _Manager.Initialize(access);
        }

        public WebService Execute(WebService ws)
        {
            // Every log call tolerates a null log service.
            _Log?.Info("Appel " + ws.Name + " " + ws.Params);
            try
            {
                _Manager.Execute(ws);
            }
            catch (Exception e)
            {
                _Log?.Error(e, "Erreur " + ws.Name);
                // A bare throw keeps the original exception and its stack trace after the failure
                // is logged.
                throw;
            }
            _Log?.Info("Retour " + ws.Name + " " + ws.Result?.RawResult);
            return ws;
        }

        public void ExecuteWithoutLog(WebService ws)
        {
            _Manager.Execute(ws);
        }
    }
}
