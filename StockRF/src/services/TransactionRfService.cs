/*
 * Turns a transaction's element list into observable inventory session lines, one per element in
 * list order. Each line starts Unchanged and keeps a reference to its element. An empty list gives
 * an empty collection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;

namespace com.jallarel.dotnet.stocksrf.services
{
    public class TransactionRfService
    {
        /// <summary>
        /// Conversion la liste des ElementTransacationRF en liste d'InventorySessionLine
        /// </summary>
        public static ObservableCollection<InventorySessionLine> ConvertTransactionElementsToInventorySessionLines(
            InventorySessionTransaction inventorySessionTransaction, List<ElementTransactionRF> linesTransaction)
        {
            ObservableCollection<InventorySessionLine> inventorySessionLines = new ObservableCollection<InventorySessionLine>();
            foreach (ElementTransactionRF item in linesTransaction)
            {
                InventorySessionLine sessionLine = InventorySessionLineFactory.New(item.LigneStock,
                    InventorySessionLine.ListInventoryStatus.Unchanged);
                // When the transaction sets InitializeQuantity, the line is prefilled from the
                // stock line's packaging quantity and unit. It then starts Modified rather than
                // Unchanged.
                if (inventorySessionTransaction.InitializeQuantity)
                {
                    sessionLine.InventoryQuantity = item.LigneStock.QuantiteConditionnement;
                    sessionLine.InventoryUnit = item.LigneStock.UniteConditionnement;
                    sessionLine.InventoryStatus = InventorySessionLine.ListInventoryStatus.Modified;
                }
                sessionLine.ElementTransactionRF = item;
                inventorySessionLines.Add(sessionLine);
            }
            return inventorySessionLines;
        }
    }
}
