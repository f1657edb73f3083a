using com.jallarel.dotnet.stocksrf.services;
using System;
using System.Collections.Generic;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    /// <summary>
    ///     Classe factory permettant la création de Menus locaux. 
    /// </summary>
    public class GS1IdentifierTypeFactory : IMenuLocalFactory
    {
        #region Attributes
        private static GS1IdentifierTypeFactory m_CurrentFactory = new GS1IdentifierTypeFactory();
        /// <summary>
        /// The cache is static and so shared by every instance. After ChangeImplementation, a new
        /// factory reuses the entries loaded by the previous one. Its LoadList runs only when the
        /// cache is empty.
        /// </summary>
        protected static Dictionary<int, MenuLocal> m_List = new Dictionary<int, MenuLocal>();
        /// <summary>
        /// MenuLocal is not virtual, so LoadList as written always requests this menu. A subclass
        /// that needs another menu has to override LoadList.
        /// </summary>
        protected const int MenuNumber = 13769;
        #endregion

        #region Public Static Methods

        /// <summary>
        /// Method to invoke in order to change de default implementation of the 
        /// <seealso cref="GS1IdentifierTypeFactory"/>
        /// </summary>
        /// <param name="pNewFactory">The new factory implementation to use.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Raised if the given parameter is null.
        /// </exception>
        public static void ChangeImplementation(GS1IdentifierTypeFactory pNewFactory)
        {
            if (pNewFactory != null)
                m_CurrentFactory = pNewFactory;
            else
                throw new ArgumentNullException();
        }
        #endregion

        #region Interface 'IMenuLocalFactory' Implementation Methods [Public]

        /// <summary>
        /// Implementation of the interface default method
        /// </summary>
        /// <returns>
        /// The Menu code of the MenuLocal defined by the GREED WMS
        /// </returns>
        public int MenuLocal => GS1IdentifierTypeFactory.MenuNumber;
        #endregion

        #region General Public Methods

        /// <summary>
        ///     Retrieve all the possible values of GS1IdentifierType
        /// </summary>
        public static Dictionary<int, MenuLocal> List => m_CurrentFactory.GetList;

        /// <summary>
        /// Retrieve a specified value of GS1IdentifierType from its Code.
        /// </summary>
        /// <param name="pCode">The specified code </param>
        /// <returns>The GS1IdentifierType associated with the code</returns>
        public static GS1IdentifierType Get(int pCode)
        {
            // An unknown code gives null, and the cast keeps it null. A cached entry that is not a
            // GS1IdentifierType throws InvalidCastException.
            return (GS1IdentifierType) m_CurrentFactory.GetByCode(pCode);
        }

        /// <summary>
        /// Retrouve un type de pattern d'identifiant GS1 à partir de sa description
        /// </summary>
        /// <param name="pDescription">La description à rechercher</param>
        /// <returns>Le type de pattern d'identifiant GS1  correspondant à la description</returns>
        public static GS1IdentifierType GetByDescription(string pDescription)
        {
            return (GS1IdentifierType) m_CurrentFactory.GetTypeByDescription(pDescription);
        }

        /// <summary>
        /// Méthode permettant de créer une nouvelle valeur de type de pattern d'identifiant GS1
        /// </summary>
        /// <param name="pCode">Le code du nouveau GS1IdentifierType</param>
        /// <param name="pDescription">La description du nouveau GS1IdentifierType</param>
        /// <returns></returns>
        public static GS1IdentifierType New(int pCode, string pDescription)
        {
            // The value is built without being added to the cache, so Get and GetByDescription
            // will not find it.
            return (GS1IdentifierType) m_CurrentFactory.CreateNew(pCode, pDescription);
        }
        #endregion

        #region Protected Virtual Methods
        /// <summary>
        /// Méthode permettant de créer un nouveau GS1IdentifierType
        /// </summary>
        /// <param name="pCode">Le code du nouveau GS1IdentifierType</param>
        /// <param name="pDescription">La description du nouveau GS1IdentifierType</param>
        /// <returns></returns>
        public virtual MenuLocal CreateNew(int pCode, string pDescription)
        {
            return new GS1IdentifierType(pCode, pDescription);
        }
        
        /// <summary>
        /// Méthode virtuelle permettant de récupérer la liste des types d'identifiant GS1.
        /// </summary>
        protected virtual Dictionary<int, MenuLocal> GetList
        {
            get { 
                // An empty result counts as not loaded. If the service returns no values, every
                // access calls it again.
                if (m_List == null || m_List.Count == 0)
                {
                    this.LoadList();
                }

                // This is the live shared dictionary. Changes made by callers affect all later
                // lookups.
                return m_List;
            }
        }

        protected virtual MenuLocal GetByCode(int pCode)
        {
            if (m_List == null || m_List.Count == 0)
            {
                this.LoadList();
            }

            if (m_List.ContainsKey(pCode))
            {
                return m_List[pCode];
            }
            else
                return null;
        }

        protected virtual MenuLocal GetTypeByDescription(string pDescription)
        {
            if (m_List.Count == 0)
                this.LoadList();

            foreach (KeyValuePair<int, MenuLocal> entry in m_List)
            {
                // This is a linear scan with an exact Equals match on Name. With duplicate names
                // the first entry met wins, and Dictionary does not define its enumeration order.
                // No match returns null.
                if (entry.Value.Name.Equals(pDescription))
                {
                    return entry.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Méthode virtuelle permettant d'initialiser la liste des types d'identifiant GS1 disponibles
        /// </summary>
        protected virtual void LoadList()
        {
            // The whole shared dictionary is replaced rather than merged, and every instance sees
            // the new one.
            m_List = new MenuLocalService().GetMenuLocalValues(this.MenuLocal, this);
        }
        #endregion
    } // -- End of GS1IdentifierTypeFactory
} //-- End Of Namespace
