using System;
using System.Reflection;

namespace com.jallarel.dotnet.stocksrf.logs
{
    public interface ILogService
    {
        void Initialize(Assembly assembly);
        void Error(string message);
        void Error(Exception exception, string message);
        void Info(string message);
        void Warn(string message);
        void Trace(string message);
        void Flush();
        /// <summary>
        /// Takes one of the TraceLevels names; an unknown name leaves the level unchanged.
        /// </summary>
        void SetLogLevel(string traceLevel);
    }
}
