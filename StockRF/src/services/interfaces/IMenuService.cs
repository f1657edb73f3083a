/*
 * Declares menu paging: an int-keyed dictionary of entries, an initialisation call, settable page
 * sizes for menus and submenus, and lookups of one page's entries by page number.
 */
using System.Collections.Generic;
using StockRF.models;

namespace com.jallarel.dotnet.stocksrf.services.interfaces
{
    public interface IMenuService
    {
        int NumberOfMenuByPage { get; set; }
        int NumberOfSubMenuByPage { get; set; }
        Dictionary<int, MenuEntry> MenuEntryDictionary { get; }

        void InitMenuDictionary();

        List<MenuEntry> GetCurrentPageMenuEntryList(int menuPageNumber);
        List<MenuEntry> GetCurrentPageSubMenuEntryList(int menuPageNumber);
    }
}
