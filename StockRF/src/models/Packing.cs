/*
 * Base pack identified by a code and an optional packaging. The stored code may be shortened at
 * construction depending on the current navigation option.
 */
using StockRF;
using System;

namespace com.jallarel.dotnet.stocksrf.models
{
    public class Packing
    {
        #region Properties
        protected string m_Code;
        public virtual String Code
        {
            get
            {
                return m_Code;
            }
        }

        /// <summary>
        /// Le code de l'emballage associé
        /// </summary>
        public virtual Packaging Packaging { get; set; }

        public virtual string PackagingCode
        {
            get { return Packaging?.Code; }
        }
        #endregion
        #region Constructeur
        internal Packing(string pCode, Packaging pPackaging)
        {
            // When the current option exists and GetNorme128 is true, a code longer than two
            // characters that starts with "00" loses those two characters, e.g. "00340123" becomes
            // "340123". A code of exactly "00" is kept as given, as is any code when the option is
            // absent or false.
            if (NavigationManager.CurrentOption != null && NavigationManager.CurrentOption.GetNorme128())
            {
                if ((pCode.Length > 2) && pCode.Substring(0, 2).Equals("00"))
                {
                    m_Code = pCode.Substring(2);
                }
                else
                {
                    m_Code = pCode;
                }
            }
            else
            {
                m_Code = pCode;
            }

            Packaging = pPackaging;
        }
        #endregion

        #region ToString
        public override String ToString()
        {
            return m_Code;
        }
        #endregion
    }
}
