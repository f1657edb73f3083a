/*
 * Serves pages of main-menu and submenu entries for a paged menu screen. The main menu is a
 * dictionary filled by InitMenuDictionary and read by page through consecutive integer keys.
 * Submenus are built on demand from the options of NavigationManager.CurrentRole. Page numbers are
 * zero-based, and both page sizes default to 20.
 */
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.exceptions;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.translations;
using StockRF.models;
using System.Collections.Generic;
using static  com.jallarel.dotnet.stocksrf.models.NavigationManager;

namespace com.jallarel.dotnet.stocksrf.services
{
    public class MenuService : IMenuService
    {
        /// <summary>
        /// Class/service Key
        /// </summary>
        public static string MenuServiceKey = "MenuServiceKey";
        public static string XmlConfigKey = "XmlConfigKey";
        public static string NavigationManagerKey = "NavigationManagerKey";
        public static string LogoffKey = "LogoffKey";

        /// <summary>
        /// Number of Menu by page
        /// </summary>
        public virtual int NumberOfMenuByPage { get; set; }

        /// <summary>
        /// Number of Submenu by page
        /// </summary>
        public virtual int NumberOfSubMenuByPage { get; set; }

        /// <summary>
        /// Dictionnaire des options menu avec menu local et groupage
        /// </summary>
        public virtual Dictionary<int, MenuEntry> MenuEntryDictionary { get; protected set; }

        public MenuService()
        {
            MenuEntryDictionary = new Dictionary<int, MenuEntry>();
            NumberOfMenuByPage = 20;
            NumberOfSubMenuByPage = 20;
        }

        /// <summary>
        /// Liste des menus de la page en cours
        /// </summary>
        /// <param name="menuPageNumber"></param>
        /// <returns></returns>
        public virtual List<MenuEntry> GetCurrentPageMenuEntryList(int menuPageNumber)
        {
            List<MenuEntry> returnedList = new List<MenuEntry>();

            // With page size 20, page 1 reads keys 20 to 39, stopping earlier if Count is reached.
            // Entries are read by key, so the dictionary keys must run 0 to Count-1 without gaps;
            // a missing key throws KeyNotFoundException.
            for (int i = menuPageNumber * NumberOfMenuByPage; i < (menuPageNumber * NumberOfMenuByPage) + NumberOfMenuByPage && i < MenuEntryDictionary.Count; i++)
            {
                //On ajoute l'élément à la liste
                returnedList.Add(MenuEntryDictionary[i]);
            }
            return returnedList;
        }

        public virtual List<MenuEntry> GetCurrentPageSubMenuEntryList(int pageNumber)
        {
            List<MenuEntry> returnedList = new List<MenuEntry>();
            int i = 0;
            foreach (var option in NavigationManager.CurrentRole.Options)
            {
                // The counter is incremented before the test, so option positions are 1-based.
                // With 20 per page, page 0 takes positions 1 to 20 and page 1 takes 21 to 40.
                // Every option is enumerated even after the page is full.
                i++;

                if (i > NumberOfSubMenuByPage * pageNumber && i <= (NumberOfSubMenuByPage * pageNumber) + NumberOfSubMenuByPage)
                {
                    // Each submenu entry is rebuilt from the option's Libelle and Code on every
                    // call, so no submenu state is kept between calls.
                    MenuEntry submenu = new MenuEntry
                    {
                        Label = option.Value.Libelle,
                        FunctionName = option.Value.Code
                    };
                    returnedList.Add(submenu);
                }
            }

            return returnedList;
        }

        /// <summary>
        /// Initialise menu dictionary
        /// </summary>
        public virtual void InitMenuDictionary()
        {
            // Replaces the whole dictionary with the one from MenuEntryFactory, so page lookups
            // use the new entries at once. The count returned through the out parameter is
            // discarded.
            MenuEntryDictionary = MenuEntryFactory.GetMenuDictionary(out int _);
        }

    }

}
