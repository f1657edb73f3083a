namespace com.jallarel.dotnet.stocksrf.models
{
    /// <summary>
    /// Model d'un client
    /// </summary>
    public class Customer
    {
        #region Attributs
        /// <summary>
        /// Le code du Client
        /// </summary>
        protected string m_Code;

        /// <summary>
        /// Le nom du Client
        /// </summary>
        protected string m_Nom;
        #endregion attributs

        #region Accésseurs
        /// <summary>
        /// Le code du client
        /// </summary>
        public virtual string Code
        {
            get { return m_Code; }
        }

        /// <summary>
        /// Le nom du client
        /// </summary>
        public virtual string Nom
        {
            get { return m_Nom; }
        }
        #endregion accesseurs

        /// <summary>
        /// Constructeur, construit un client
        /// </summary>
        /// <param name="pCode">Le code du client</param>
        /// <param name="pNom">Le nom du client</param>
        public Customer(string pCode, string pNom)
        {
            m_Code = pCode;
            m_Nom = pNom;
        }
    }//Customer
}//namespace com.jallarel.dotnet.stocksrf.models
