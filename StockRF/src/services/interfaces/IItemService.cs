using System.Collections.Generic;
using com.jallarel.dotnet.stocksrf.models;

namespace com.jallarel.dotnet.stocksrf.services.interfaces
{
    public interface IItemService
    {
        /// <summary>
        /// Fills the item's details from the server (XITMDET); pForceReload asks again even when loaded.
        /// </summary>
        void GetDetailArticle(Item pItem, bool pForceReload);
        List<Batch> GetLots(Item pItem);
    }
}
