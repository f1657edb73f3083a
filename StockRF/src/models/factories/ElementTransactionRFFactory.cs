using System;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    /// <summary>
    /// Factory permettant de simplifier la création des objets ElementTransactionRF
    /// </summary>
    public class ElementTransactionRfFactory
    {
        /// <summary>
        /// The single factory behind every static New call. It exists as soon as the type is
        /// initialized. ChangeImplementation swaps it for the whole process, and objects already
        /// built keep whatever the previous factory produced.
        /// </summary>
        private static ElementTransactionRfFactory m_CurrentFactory = new ElementTransactionRfFactory();

        /// <summary>
        /// Changer l'implémentation pour remplacer celle par défaut. 
        /// </summary>
        /// <param name="pNewFactory">La nouvelle implémentation</param>
        public static void ChangeImplementation(ElementTransactionRfFactory pNewFactory)
        {
            // Null is refused so m_CurrentFactory is never null, and the New methods never need to
            // check it. The exception carries no parameter name.
            if (pNewFactory != null)
                m_CurrentFactory = pNewFactory;
            else
                throw new ArgumentNullException();
        }

        /// <summary>
        /// Cette méthode créer un nouvel objet ElementTransactionRF
        /// </summary>
        /// <returns>Un nouvelle instance </returns>
        public static ElementTransactionRF New(string pColonne1, string pColonne2, string pColonne3, string pColonne4, string pColonne5, string pColonne6, string pColonne7, string pColonne8, StockLine pLigneStock)
        {
            // The static entry points only forward to the current instance's virtual CreateNew. A
            // subclass installed through ChangeImplementation therefore changes construction
            // without touching any caller. Columns are passed by position and unchanged, so their
            // order must match the ElementTransactionRF constructor. No value is checked or
            // trimmed here.
            return m_CurrentFactory.CreateNew(pColonne1, pColonne2, pColonne3, pColonne4, pColonne5, pColonne6, pColonne7, pColonne8, pLigneStock);
        }

        /// <summary>
        /// Cette méthode créer un nouvel objet ElementTransactionRF
        /// </summary>
        /// <returns>Un nouvelle instance </returns>
        public static ElementTransactionRF New(string pColonne1, string pColonne2, string pColonne3, string pColonne4, string pColonne5, string pColonne6, string pColonne7, string pColonne8, string pColonne9, string pColonne10, PreparationSheet pBonPreparation)
        {
            // The ten-column overloads differ only in the type of the last argument. C# picks the
            // overload from that argument's compile-time type, so each context type (preparation
            // sheet, its line, list to move, its line, stock line, sub-packing, inventory session)
            // reaches its own constructor.
            return m_CurrentFactory.CreateNew(pColonne1, pColonne2, pColonne3, pColonne4, pColonne5, pColonne6, pColonne7, pColonne8,pColonne9,pColonne10, pBonPreparation);
        }

        /// <summary>
        /// Cette méthode créer un nouvel objet ElementTransactionRF
        /// </summary>
        /// <returns>Un nouvelle instance </returns>
        public static ElementTransactionRF New(string pColonne1, string pColonne2, string pColonne3, string pColonne4, string pColonne5, string pColonne6, string pColonne7, string pColonne8, string pColonne9, string pColonne10, PreparationSheetLine pLigneBonPreparation)
        {
            return m_CurrentFactory.CreateNew(pColonne1, pColonne2, pColonne3, pColonne4, pColonne5, pColonne6, pColonne7, pColonne8, pColonne9, pColonne10, pLigneBonPreparation);
        }

        /// <summary>
        /// Cette méthode créer un nouvel objet ElementTransactionRF
        /// </summary>
        /// <returns>Un nouvelle instance </returns>
        public static ElementTransactionRF New(string pColonne1, string pColonne2, string pColonne3, string pColonne4, string pColonne5, string pColonne6, string pColonne7, string pColonne8, string pColonne9, string pColonne10, ListToMove pListeADeplacer)
        {
            return m_CurrentFactory.CreateNew(pColonne1, pColonne2, pColonne3, pColonne4, pColonne5, pColonne6, pColonne7, pColonne8, pColonne9, pColonne10, pListeADeplacer);
        }

        /// <summary>
        /// Cette méthode créer un nouvel objet ElementTransactionRF
        /// </summary>
        /// <returns>Un nouvelle instance </returns>
        public static ElementTransactionRF New(string pColonne1, string pColonne2, string pColonne3, string pColonne4, string pColonne5, string pColonne6, string pColonne7, string pColonne8, string pColonne9, string pColonne10, ListToMoveLine pLigneListeDeplacer)
        {
            return m_CurrentFactory.CreateNew(pColonne1, pColonne2, pColonne3, pColonne4, pColonne5, pColonne6, pColonne7, pColonne8, pColonne9, pColonne10, pLigneListeDeplacer);
        }

        /// <summary>
        /// Cette méthode créer un nouvel objet ElementTransactionRF
        /// </summary>
        /// <returns>Un nouvelle instance </returns>
        public static ElementTransactionRF New(string pColonne1, string pColonne2, string pColonne3, string pColonne4, string pColonne5, string pColonne6, string pColonne7, string pColonne8, string pColonne9, string pColonne10, StockLine pLigneStock)
        {
            // This has the same context type as the eight-column overload. The two are told apart
            // only by how many column strings are passed, so adding or dropping one column
            // switches to the other constructor.
            return m_CurrentFactory.CreateNew(pColonne1, pColonne2, pColonne3, pColonne4, pColonne5, pColonne6, pColonne7, pColonne8, pColonne9, pColonne10, pLigneStock);
        }

        /// <summary>
        /// Cette méthode créer un nouvel objet ElementTransactionRF
        /// </summary>
        /// <returns>Un nouvelle instance </returns>
        public static ElementTransactionRF New(string pColonne1, string pColonne2, string pColonne3, string pColonne4, string pColonne5, string pColonne6, string pColonne7, string pColonne8, string pColonne9, string pColonne10, SubPacking pSousConditionnement)
        {
            return m_CurrentFactory.CreateNew(pColonne1, pColonne2, pColonne3, pColonne4, pColonne5, pColonne6, pColonne7, pColonne8, pColonne9, pColonne10, pSousConditionnement);
        }

        /// <summary>
        /// Cette méthode créer un nouvel objet ElementTransactionRF
        /// </summary>
        /// <returns>Un nouvelle instance </returns>
        public static ElementTransactionRF New(string pColonne1, string pColonne2, string pColonne3, string pColonne4, string pColonne5, string pColonne6, string pColonne7, string pColonne8, string pColonne9, string pColonne10, InventorySession pSessionInventaire)
        {
            return m_CurrentFactory.CreateNew(pColonne1, pColonne2, pColonne3, pColonne4, pColonne5, pColonne6, pColonne7, pColonne8, pColonne9, pColonne10, pSessionInventaire);
        }

        #region Méthodes virtuelles à redéfinir si besoin

        /// <summary>
        /// Méthode virtuelle permettant la création d'un nouvel objet ElementTransactionRF
        /// </summary>
        /// <returns>Un nouvelle instance </returns>
        protected virtual ElementTransactionRF CreateNew(string pColonne1, string pColonne2, string pColonne3, string pColonne4, string pColonne5, string pColonne6, string pColonne7, string pColonne8, StockLine pLigneStock)
        {
            // Each static New overload has exactly one matching virtual CreateNew overload. A
            // subclass that overrides only some of them keeps the default construction for the
            // rest. A new context type needs both a static New and a virtual CreateNew, or no
            // override can be reached.
            return new ElementTransactionRF( pColonne1,  pColonne2,  pColonne3,  pColonne4,  pColonne5,  pColonne6,  pColonne7,  pColonne8, pLigneStock);
        }


        /// <summary>
        /// Méthode virtuelle permettant la création d'un nouvel objet ElementTransactionRF
        /// </summary>
        /// <returns>Un nouvelle instance </returns>
        protected virtual ElementTransactionRF CreateNew(string pColonne1, string pColonne2, string pColonne3, string pColonne4, string pColonne5, string pColonne6, string pColonne7, string pColonne8, string pColonne9, string pColonne10, PreparationSheet pBonPreparation)
        {
            return new ElementTransactionRF(pColonne1, pColonne2, pColonne3, pColonne4, pColonne5, pColonne6, pColonne7, pColonne8, pColonne9, pColonne10, pBonPreparation);
        }

        /// <summary>
        /// Méthode virtuelle permettant la création d'un nouvel objet ElementTransactionRF
        /// </summary>
        /// <returns>Un nouvelle instance </returns>
        protected virtual ElementTransactionRF CreateNew(string pColonne1, string pColonne2, string pColonne3, string pColonne4, string pColonne5, string pColonne6, string pColonne7, string pColonne8, string pColonne9, string pColonne10, PreparationSheetLine pLigneBonPreparation)
        {
            return new ElementTransactionRF(pColonne1, pColonne2, pColonne3, pColonne4, pColonne5, pColonne6, pColonne7, pColonne8, pColonne9, pColonne10, pLigneBonPreparation);
        }

        /// <summary>
        /// Méthode virtuelle permettant la création d'un nouvel objet ElementTransactionRF
        /// </summary>
        /// <returns>Un nouvelle instance </returns>
        protected virtual ElementTransactionRF CreateNew(string pColonne1, string pColonne2, string pColonne3, string pColonne4, string pColonne5, string pColonne6, string pColonne7, string pColonne8, string pColonne9, string pColonne10, ListToMove pListeADeplacer)
        {
            return new ElementTransactionRF(pColonne1, pColonne2, pColonne3, pColonne4, pColonne5, pColonne6, pColonne7, pColonne8, pColonne9, pColonne10, pListeADeplacer);
        }

        /// <summary>
        /// Méthode virtuelle permettant la création d'un nouvel objet ElementTransactionRF
        /// </summary>
        /// <returns>Un nouvelle instance </returns>
        protected virtual ElementTransactionRF CreateNew(string pColonne1, string pColonne2, string pColonne3, string pColonne4, string pColonne5, string pColonne6, string pColonne7, string pColonne8, string pColonne9, string pColonne10, ListToMoveLine pLigneListeDeplacer)
        {
            return new ElementTransactionRF(pColonne1, pColonne2, pColonne3, pColonne4, pColonne5, pColonne6, pColonne7, pColonne8, pColonne9, pColonne10, pLigneListeDeplacer);
        }

        /// <summary>
        /// Méthode virtuelle permettant la création d'un nouvel objet ElementTransactionRF
        /// </summary>
        /// <returns>Un nouvelle instance </returns>
        protected virtual ElementTransactionRF CreateNew(string pColonne1, string pColonne2, string pColonne3, string pColonne4, string pColonne5, string pColonne6, string pColonne7, string pColonne8, string pColonne9, string pColonne10, StockLine pLigneStock)
        {
            // This is the ten-column StockLine variant. Overriding the eight-column CreateNew does
            // not change this one, and the reverse holds too.
            return new ElementTransactionRF(pColonne1, pColonne2, pColonne3, pColonne4, pColonne5, pColonne6, pColonne7, pColonne8, pColonne9, pColonne10, pLigneStock);
        }

        /// <summary>
        /// Méthode virtuelle permettant la création d'un nouvel objet ElementTransactionRF
        /// </summary>
        /// <returns>Un nouvelle instance </returns>
        protected virtual ElementTransactionRF CreateNew(string pColonne1, string pColonne2, string pColonne3, string pColonne4, string pColonne5, string pColonne6, string pColonne7, string pColonne8, string pColonne9, string pColonne10, SubPacking pSousConditionnement)
        {
            return new ElementTransactionRF(pColonne1, pColonne2, pColonne3, pColonne4, pColonne5, pColonne6, pColonne7, pColonne8, pColonne9, pColonne10, pSousConditionnement);
        }

        /// <summary>
        /// Méthode virtuelle permettant la création d'un nouvel objet ElementTransactionRF
        /// </summary>
        /// <returns>Un nouvelle instance </returns>
        protected virtual ElementTransactionRF CreateNew(string pColonne1, string pColonne2, string pColonne3, string pColonne4, string pColonne5, string pColonne6, string pColonne7, string pColonne8, string pColonne9, string pColonne10, InventorySession pSessionInventaire)
        {
            return new ElementTransactionRF(pColonne1, pColonne2, pColonne3, pColonne4, pColonne5, pColonne6, pColonne7, pColonne8, pColonne9, pColonne10, pSessionInventaire);
        }
        #endregion
    }
}
