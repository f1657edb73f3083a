using System;
using System.Collections.Generic;
using com.jallarel.dotnet.stockrf.webservices;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
	/// <summary>
	/// Document types come from a local menu read through the web service. They are cached in a
	/// static dictionary shared by every implementation and loaded on first use.
	/// </summary>
	public class DocumentX3TypeFactory
    {
        protected const int MenuNumber = 701;

        /// <summary>
        /// Implementation courante
        /// </summary>
        private static DocumentX3TypeFactory m_CurrentFactory = new DocumentX3TypeFactory();
        /// <summary>
        /// Keyed by the integer XCODE of each menu line.
        /// </summary>
        protected static Dictionary<int, MenuLocal> m_List = new Dictionary<int, MenuLocal>();

        /// <summary>
        /// Méthode permettant de changer l'implémentation utilisée lors de la création de nouvelles variables de type DocumentX3Type
        /// </summary>
        /// <param name="pNewFactory">Nouvelle implémentation à utiliser lors de la création de nouvelles variables de type DocumentX3Type</param>
        /// <exception cref="System.ArgumentNullException">pNewFactory est null</exception>
        public static void ChangeImplementation(DocumentX3TypeFactory pNewFactory)
        {
            if (pNewFactory != null)
            {
                DocumentX3TypeFactory.m_CurrentFactory = pNewFactory;
            }
            else
            {
                throw new System.ArgumentNullException();
            }
        }

        /// <summary>
        /// Numéro du menu local des types de documents
        /// </summary>
        public int MenuLocal { get { return DocumentX3TypeFactory.MenuNumber; } }

        /// <summary>
        /// Accesseur en lecture seule de la liste des types de documents
        /// </summary>
        public static Dictionary<int, MenuLocal> List { get { return m_CurrentFactory.GetList; } }

        /// <summary>
        /// Retourne le type de document X3 du code souhaité à l'aide de l'implémentation courante
        /// </summary>
        /// <param name="pCode">Code du type de document</param>
        /// <returns>Document X3 Type</returns>
        public static DocumentX3Type Get(int pCode)
        {
            // Returns null when the code is not in the list. The cast relies on CreateNew
            // returning a DocumentX3Type; an override returning another MenuLocal makes it throw
            // InvalidCastException.
            return (DocumentX3Type)m_CurrentFactory.GetByCode(pCode);
        }

        /// <summary>
        /// Retourne le type de document X3 correspondant à la description à l'aide de l'implémentation courante
        /// </summary>
        /// <param name="pDescription">Description du type de document</param>
        /// <returns>DocumentX3Type</returns>
        public static DocumentX3Type GetByDescription(string pDescription)
        {
            return (DocumentX3Type)m_CurrentFactory.GetStatusByDescription(pDescription);
        }

        /// <summary>
        /// Instancie une nouvelle variable de type DocumentX3Type à l'aide de l'implémentation courante
        /// </summary>
        /// <param name="pCode">Code du type de document</param>
        /// <param name="pDescription">Description du type de document</param>
        /// <returns>Document X3 Type créé</returns>
        public static DocumentX3Type New(int pCode, string pDescription)
        {
            return (DocumentX3Type)m_CurrentFactory.CreateNew(pCode, pDescription);
        }

        /// <summary>
        /// Instancie une nouvelle variable de type DocumentX3Type
        /// </summary>
        /// <param name="pCode">Code du type de document</param>
        /// <param name="pDescription">Description du type de document</param>
        protected virtual MenuLocal CreateNew(int pCode, string pDescription)
        {
            return new DocumentX3Type(pCode, pDescription);
        }

        /// <summary>
        /// Accesseur en lecture seule de la liste des types de documents
        /// </summary>
        protected virtual Dictionary<int, MenuLocal> GetList
        {
            get
            {
                // The list reloads whenever it is empty, so a menu that returns no lines triggers
                // a web service call on every access.
                if (m_List == null || m_List.Count == 0)
                {
                    this.LoadList();
                }

                return m_List;
            }
        }

        /// <summary>
        /// Retourne le type de document X3 du code souhaité
        /// </summary>
        /// <param name="pCode">Code du type du document à retourner</param>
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
            {
                return null;
            }
        }

        /// <summary>
        /// Retourne le statut correspondant à la description donnée
        /// </summary>
        /// <param name="pDescription">Description de l'état à retourner</param>
        protected virtual MenuLocal GetStatusByDescription(string pDescription)
        {
            if (m_List.Count == 0)
            {
                LoadList();
            }

            foreach (var status in m_List)
            {
                // The comparison is exact and case-sensitive, and the first match in dictionary
                // order is returned. A type with a null Name throws here.
                if (status.Value.Name.Equals(pDescription))
                {
                    return status.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Charge la liste des types de documents
        /// </summary>
        protected virtual void LoadList()
        {
            SubProgSimpleParams paramsSubProg = new SubProgSimpleParams();

            paramsSubProg.Set("XMENULOC", this.MenuLocal);

            // Calls the XGETVALML sub-program with the menu number in XMENULOC. Each returned line
            // supplies XCODE and XLIBELLE.
            WebService ws = new WebService("XGETVALML", paramsSubProg);

            VerticalApp.WebServiceServerManager.Execute(ws);

            foreach (X3TableLine tableLine in ws.GetTable().Lines)
            {
                // Entries are built by the current implementation, not by this instance. XCODE
                // must parse as an integer, or a FormatException is thrown, and must be unique,
                // since Add throws on a duplicate. An exception midway leaves the list partly
                // filled, and because it is no longer empty, later reads do not reload it.
                m_List.Add(Convert.ToInt32(tableLine.Get("XCODE")), DocumentX3TypeFactory.m_CurrentFactory.CreateNew(Convert.ToInt32(tableLine.Get("XCODE")), tableLine.Get("XLIBELLE")));
            }
        }
    }
}
