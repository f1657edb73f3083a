using System;
using com.jallarel.dotnet.stockrf.webservices;

namespace com.jallarel.dotnet.stocksrf.conversion
{
    public static class DateConvert
    {
        /// <summary>
        /// Reads a server date (yyyyMMdd); null or "" gives DateTime.MinValue.
        /// </summary>
        public static DateTime StringToDate(string value)
        {
            return ConvertWS.ToDate(value, nameof(value));
        }
    }
}
