/*
 * Extends the base RF transaction with the state of an inventory session: the last scan text, a
 * flag saying whether a line may be added, the SSCC starting state, a flag for quantity
 * initialization and an observable list of InventorySessionLine objects. The constructor only
 * forwards its arguments to TransactionRfBase and creates that list empty. GetInventorySession
 * gathers the SessionInventaire of each base transaction line.
 */
using StockRF.models;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace com.jallarel.dotnet.stocksrf.models
{
    public class InventorySessionTransaction : TransactionRfBase
    {
        protected string m_EtatDebutSSCC  ;
        protected bool m_InitializeQuantity;

        public string Scan { get; set; }


        public bool AddLineIsPossible { get; set; }

        public string EtatDebutSSCC
        {
            get { return m_EtatDebutSSCC; }
            set
            {
                m_EtatDebutSSCC = value;
            }
        }

        public bool InitializeQuantity
        {
            get { return m_InitializeQuantity; }
            set
            {
                m_InitializeQuantity = value;
            }
        }

        /// <summary>
        /// ObservableCollection raises change notifications when lines are added or removed, and
        /// the constructor creates it empty.
        /// </summary>
        public ObservableCollection<InventorySessionLine> InventorySessionLines { get; set; }

     
        public InventorySessionTransaction(string code, string libelle, OptionRF option, TypesOperation typeOperation, OriginesScan origineScan, bool norme128, List<string> libelles, List<int> largeursColonne, MouvementValidationTypes validationMouvement, ParamImpressionSSCC impressionSSCC, List<string> headerFields, List<ElementTransactionRF> linesTransaction, TableTypes tableType) : base(code, libelle, option, typeOperation, origineScan, norme128, libelles, largeursColonne, validationMouvement, impressionSSCC, headerFields, linesTransaction, tableType)
        {


            InventorySessionLines = new ObservableCollection<InventorySessionLine>();
        }

        /// <summary>
        /// Builds a new list with one entry per element of LinesTransaction, in the same order,
        /// without filtering out nulls or duplicates.
        /// </summary>
        public virtual List<InventorySession> GetInventorySession()
        {
            List<InventorySession> inventorySessions = new List<InventorySession>();
            foreach (ElementTransactionRF ligne in LinesTransaction)
            {
                inventorySessions.Add(ligne.SessionInventaire);
            }
            return inventorySessions;
        }

     

    }
}
