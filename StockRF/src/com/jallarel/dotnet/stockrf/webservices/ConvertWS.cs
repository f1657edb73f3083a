/*
 * Converts between the string forms used by the web service and .NET values. Each parsing method
 * wraps any conversion failure in a FormatWebServiceException that names the field, so the caller
 * learns which field was malformed. Dates travel as eight digits (four for the year, then two each
 * for month and day) and times as four digits (hours, then minutes). An empty or null date string
 * becomes DateTime.MinValue instead of an error.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using com.jallarel.dotnet.stockrf.webservices.exceptions;

namespace com.jallarel.dotnet.stockrf.webservices {
    public class ConvertWS
    {
        public static int ToInt32(string pValeur,string pChamp)
        {
            try
            {
                // A null value converts to 0, while text that is not an integer or is out of range
                // is rethrown as the field's format exception.
                return Convert.ToInt32(pValeur);
            }
            catch (Exception ex)
            {
                throw new FormatWebServiceException(pChamp, ex);
            }
        }

        public static Int64 ToInt64(string pValeur,string pChamp)
        {
            try
            {
                return Convert.ToInt64(pValeur);
            }
            catch (Exception ex)
            {
                throw new FormatWebServiceException(pChamp, ex);
            }
        }

        public static DateTime ToDate(string xDateString, string pChamp)
        {
            try
            {
                DateTime xDate;

                if (string.IsNullOrEmpty(xDateString)) 
                {
                    xDate = DateTime.MinValue;
                } 
                else 
                {
                    // Characters 0–3 give the year, 4–5 the month and 6–7 the day, and anything
                    // after the eighth character is ignored; a shorter string or an impossible
                    // date throws and is rethrown as a format error.
                    xDate = new DateTime(Convert.ToInt32(xDateString.Substring(0, 4)),
                        Convert.ToInt32(xDateString.Substring(4, 2)), Convert.ToInt32(xDateString.Substring(6, 2)));
                }

                return xDate;
            }
            catch (Exception ex)
            {
                throw new FormatWebServiceException(pChamp, ex);
            }
        }


        public static DateTime ToDateTime(string xDateString, string xTimeString, string pChamp)
        {
            try
            {
                DateTime xDateTime;

                // Only the date string decides the empty case, so a non-empty date with a null or
                // too-short time string throws and is wrapped.
                if (string.IsNullOrEmpty(xDateString))
                {
                    xDateTime = DateTime.MinValue;
                }
                else
                {
                    // Hours come from the first two characters of the time and minutes from the
                    // next two; seconds are always 0.
                    xDateTime = new DateTime(Convert.ToInt32(xDateString.Substring(0, 4)),
                        Convert.ToInt32(xDateString.Substring(4, 2)), Convert.ToInt32(xDateString.Substring(6, 2)),
                        Convert.ToInt32(xTimeString.Substring(0, 2)), Convert.ToInt32(xTimeString.Substring(2, 2)), 0);
                }

                return xDateTime;
            }
            catch (Exception ex)
            {
                throw new FormatWebServiceException(pChamp, ex);
            }
        }


        public static string ToString(DateTime xDate) 
        {
            string sDate;
            // Mirrors ToDate's layout with zero padding and no separators; the time part of the
            // value is dropped.
            sDate = string.Format("{0:0000}", xDate.Year) +
                string.Format("{0:00}", xDate.Month) +
                string.Format("{0:00}", xDate.Day);

            return sDate;
        }

        public static decimal ToDecimal(string pValeur,string pChamp)
        {
            try
            {
                //Remplace virgule par le séparateur décimal courant
                  pValeur = pValeur.Replace(",", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                //Remplace point par le séparateur décimal courant
                  pValeur = pValeur.Replace(".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);

                // Because both comma and dot become the current culture's separator, "1,5" and
                // "1.5" both parse as one and a half; a null value throws at Replace and is
                // wrapped like any other failure.
                return Convert.ToDecimal(pValeur, CultureInfo.CurrentCulture);
            }
            catch (Exception ex)
            {
                throw new FormatWebServiceException(pChamp, ex);
            }
        }

        //Conversion des nombres à virgule pour le web service, on ne veut pas d'espace pour le séparateur des milliers
        public static string ToX3XMLDecimal(decimal pValeur) {
            // decimal.ToString follows the current culture, so any comma it produces is turned
            // into a dot; 12,5 is sent as "12.5".
            return pValeur.ToString().Replace(",", ".");
        }

        public static int BoolToX3int(bool value) {
            // Maps true to 2 and false to 1; WebService.GetBoolean reads "2" back as true.
            return value.Equals(true) ? 2 : 1;
        }
    }
}
