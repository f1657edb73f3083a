/*
 * Represents an RF user identified by its code, with login, site, language and a list of forbidden
 * function codes used to allow or refuse actions. Ordering and equality rely on Code alone, and
 * the static Current field holds one user reachable from anywhere in the program.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace com.jallarel.dotnet.stocksrf.models
{
    public class User : IComparable<User>, IEquatable<User>
    {
    	#region Types
        public enum FunctionName { NotFoundButton, PrintSscc }
        #endregion

		#region Attributs
        public static User Current;
    	protected string m_Badge;
        protected string m_Code;
        protected string m_Login;
        protected string m_Password;
        protected Site m_Site;
		/// <summary>
		/// This default name stays in place when the login constructor is used, because that
		/// constructor sets no name.
		/// </summary>
		protected string m_Name = "N/C";
		/// <summary>
		/// Defaults to the current culture's three-letter ISO language name in upper case, for
		/// example FRA for French.
		/// </summary>
		protected string m_Language = CultureInfo.CurrentCulture.ThreeLetterISOLanguageName.ToUpper();
		protected string m_Poste;
		protected List<string> m_ForbiddenFunctions = new List<string>();
		protected string m_AutomaticDisconnectionTime;
        protected bool m_MustEndOperationBeforeStartAnother = true;
        protected Dictionary<string, bool> m_Authorizations = new Dictionary<string, bool>();
        #endregion

        #region Proprietes
        public virtual string Badge { get { return m_Badge; } }
        public virtual string Code { get { return m_Code; } }
        public virtual string Login { get { return m_Login; } }
        public virtual string Password { get { return m_Password; } }
        public virtual Site Site { get { return m_Site; } set { m_Site = value; } }
        public virtual string Name { get{ return m_Name; } }
		public virtual string Language { get {return m_Language;} set{m_Language = value;}}
		public virtual string Poste { get { return m_Poste; } }
        public virtual List<string> ForbiddenFunctions { get { return m_ForbiddenFunctions; } set { m_ForbiddenFunctions = value; } }
        public virtual bool MustEndOperationBeforeStartAnother { get { return m_MustEndOperationBeforeStartAnother; } }
        #endregion

        #region Constructeur
        public User(string pCode, string pName)
        {
        	m_Code = pCode;
        	m_Name = pName;
        }
		
        public User(string pCode, string pLogin, string pMotDePasse, Site pSite, List<string> pFonctionsInterdites)
        {
            m_Code = pCode;
            m_Login = pLogin;
            m_Password = pMotDePasse;
            m_Site = pSite;
            m_ForbiddenFunctions = pFonctionsInterdites;
        }
        #endregion

        #region Methodes
		/// <summary>
		/// Orders users by Code only; a null pOther or a null Code throws NullReferenceException.
		/// </summary>
		public virtual  int CompareTo(User pOther)
        {
            return this.Code.CompareTo(pOther.Code);
        }

		/// <summary>
		/// Two users are equal when their codes are equal, whatever their other fields hold.
		/// </summary>
		public virtual bool Equals(User pOther)
        {
            return this.Code.Equals(pOther.Code);
        }

        /// <summary>
        /// A function is allowed unless its code is in the forbidden list; NotFoundButton checks
        /// 015 and PrintSscc checks 003.
        /// </summary>
        public virtual bool IsFunctionAuthorized(FunctionName pFunctionName)
        {
            if (this.m_ForbiddenFunctions.Contains(GetFunctionCode(pFunctionName)))
                return false;

            return true;
        }

        protected virtual string GetFunctionCode(FunctionName pFunctionName)
        {
            switch (pFunctionName)
            {
                case FunctionName.NotFoundButton: return "015";
                case FunctionName.PrintSscc: return "003";
            }

            // An enum value with no mapping returns XXX, so it is refused only if that literal is
            // in the forbidden list.
            return "XXX";
        }
        #endregion
    }
}
