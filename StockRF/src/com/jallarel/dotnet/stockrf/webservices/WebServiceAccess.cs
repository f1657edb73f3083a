using System;

namespace com.jallarel.dotnet.stockrf.webservices
{
    public class WebServiceAccess: ICloneable
    {
		
		
		private string m_Url;

		public string Url { get => m_Url; set => m_Url = value; }

		private string m_Alias;

		public string Alias { get => m_Alias; set => m_Alias = value; }
		
		private string m_PoolId;

		public string PoolId { get => m_PoolId; set => m_PoolId = value; }

		private string m_Login;

		public string Login { get => m_Login; set => m_Login = value; }
		
		private string m_Password;

		public string Password { get => m_Password; set => m_Password = value; }

		private string m_Language;

		public string Language { get => m_Language; set => m_Language = value; }

		public string Name => m_Alias + " (" + m_Url + ")";

		/// <summary>
		/// Chains to the two-argument constructor first, so the URL gets its scheme prefix before
		/// the credentials are stored.
		/// </summary>
		[Obsolete ("Utiliser version avec 2 paramètres scan")]
		public WebServiceAccess(
            string pUrl,
            string pAlias,
            string pPoolId,
            string pLogin,
			string pPassword)
			: this(pUrl, pAlias)
		{
			this.m_Alias = pAlias;
		    this.m_PoolId = pPoolId;
			this.m_Login = pLogin;
			this.m_Password = pPassword;
		}

		[Obsolete ("Utiliser version avec 2 paramètres scan")]
		public WebServiceAccess(
			string pUrl, 
			string pAlias, 
			string pPoolId,
			string pLogin, 
			string pPassword, 
			string pLanguage)
			: this(pUrl, pAlias, pPoolId, pLogin, pPassword)
		{
			this.m_Language = pLanguage;
		}

		public WebServiceAccess (string pUrl, string pAlias) {
			this.m_Url = pUrl;
			this.m_Alias = pAlias;
			this.m_PoolId = string.Empty;
			this.m_Login = string.Empty;
			this.m_Password = string.Empty;
			this.m_Language = string.Empty;

            if (!this.m_Url.StartsWith ("http://") && !this.m_Url.StartsWith ("https://")) {
                this.m_Url = "http://" + this.m_Url;
            }

        }

        /// <summary>
        /// Unlike the other constructors, this one leaves Language null and does not touch the URL
        /// scheme.
        /// </summary>
        public WebServiceAccess() {
			this.m_Url = string.Empty;
			this.m_Alias = string.Empty;
			this.m_PoolId = string.Empty;
			this.m_Login = string.Empty;
			this.m_Password = string.Empty;
        }

        public override string ToString() {
			// Shows the login instead of the URL, unlike Name.
			return m_Alias + " (" + m_Login + ")";
        }

        public object Clone() {
			// Passing the URL back through the constructor leaves an already-prefixed URL
			// unchanged, and every field is an immutable string, so the copy shares no mutable
			// state.
			return new WebServiceAccess (this.Url, this.Alias, this.PoolId, this.Login, this.Password, this.Language);
        }
    }
}
