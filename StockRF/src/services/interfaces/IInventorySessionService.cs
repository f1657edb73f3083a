/*
 * Shared state of an inventory counting flow: the session, its current transaction, the line being
 * edited, the scan and location, plus quantity checks, line updates and the final save. View
 * models pass one instance between pages and read the current transaction from it.
 */
using System.Collections.Generic;
using com.jallarel.dotnet.stocksrf.models;

namespace com.jallarel.dotnet.stocksrf.services.interfaces
{
    public interface IInventorySessionService
    {
        InventorySessionTransaction InventorySessionTransaction { get; set; }
        InventorySession InventorySession { get; set; }
        /// <summary>
        /// Set by the detail page to the line about to be opened, before it navigates.
        /// </summary>
        InventorySessionLine InventoryLine { get; set; }
        List<Batch> ItemBatchList { get; set; }
        string Scan { get; set; }
        string Emplacement { get; set; }
        string NavigationBackfromCounting { get; set; }
        string FirstControlMessage { get; }
        bool SessionHasLine();
        string GetTransactionMessage();
        void LocationControl(InventorySessionLine inventorySessionLine, bool pType);
        void ControleInformations(InventorySessionLine inventorySessionLine, InventorySession inventorySession);
        ElementTransactionRF GetColumnsForNewInventoryLine(InventorySessionLine inventoryNewLine);
        string GetCtrnum(string pScan);
        void LoadItemDetails(Item item);
        Batch GetInventoryBatchByCode(string batchCode);
        bool IsDetailLineQuantityValid(InventorySessionLine inventoryLine, decimal lineQuantity, Unit unit);
        void VerifyInventorySessionFromTransaction(string scan);
        /// <summary>
        /// Cleared by the detail page before a quantity check; its first message is shown when the
        /// check fails.
        /// </summary>
        List<string> ControlMessages { get; set; }
        bool IsValidInventoryQuantityDecimal(string textValue, InventorySessionLine line);
        void ChangeInventoryLineQuantityAndStatus(InventorySessionLine inventoryLine, string textQuantity);
        void DoUpdateInventory(List<InventorySessionLine> pTableau);
    }
}
