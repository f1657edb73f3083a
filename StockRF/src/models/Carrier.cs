namespace com.jallarel.dotnet.stocksrf.models
{
    /// <summary>
    /// Model d'un transporteur
    /// </summary>
    public class Carrier
    {
        #region Attributs
        /// <summary>
        /// Le code du transporteur
        /// </summary>
        protected string m_Code;

        /// <summary>
        /// Le nom du transporteur
        /// </summary>
        protected string m_Nom;
        #endregion attributs

        #region Accésseurs
        /// <summary>
        /// Le code du Transporteur
        /// </summary>
        public virtual string Code
        {
            get { return m_Code; }
        }

        /// <summary>
        /// Le nom du Transporteur
        /// </summary>
        public virtual string Nom
        {
            get { return m_Nom; }
        }
        #endregion accesseurs

        /// <summary>
        /// Constructeur, construit un transporteur
        /// </summary>
        /// <param name="pCode">Le code du transporteur</param>
        /// <param name="pNom">Le nom du transporteur</param>
        public Carrier(string pCode, string pNom)
        {
            m_Code = pCode;
            m_Nom = pNom;
        }
    }//Carrier
}//namespace com.jallarel.dotnet.stocksrf.models
