/*
 * Builds the menu entries shown to the current user by calling the XGETMENL service through a
 * replaceable static factory. DoGetMenuDictionary reads the per-page button count and the returned
 * table, and drops function codes listed in User.Current.ForbiddenFunctions. It passes the rest to
 * AddMenuEntry, which keeps only codes that NavigationManager recognises. Entries are keyed by
 * insertion order, starting from zero.
 */
using com.jallarel.dotnet.stockrf.webservices;
using StockRF.models;
using System;
using System.Collections.Generic;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    public class MenuEntryFactory
    {
        private static MenuEntryFactory m_CurrentFactory = new MenuEntryFactory();

        public static void ChangeImplementation(MenuEntryFactory pNewFactory)
        {
            if (pNewFactory == null)
            {
                throw new ArgumentNullException();
            }
            m_CurrentFactory = pNewFactory;
        }

        public static MenuEntry New()
        {
            return m_CurrentFactory.CreateNew();
        }

        public static Dictionary<int, MenuEntry> GetMenuDictionary(out int numberOfButtonsByPage)
        {
            return m_CurrentFactory.DoGetMenuDictionary(out numberOfButtonsByPage);
        }

        public virtual MenuEntry CreateNew()
        {
            return new MenuEntry();
        }

        protected virtual Dictionary<int, MenuEntry> DoGetMenuDictionary(out int numberOfButtonsByPage)
        {
            Dictionary<int, MenuEntry> menuEntryDictionary = new Dictionary<int, MenuEntry>();
            SubProgSimpleParams pSPSP = new SubProgSimpleParams();
            WebService pWS = new WebService("XGETMENL", pSPSP);
            VerticalApp.WebServiceServerManager.Execute(pWS);
            // The out value is set before the table is read, so callers get a page size even when
            // the table is null and the dictionary comes back empty.
            numberOfButtonsByPage = pWS.GetInt32("XNBBOUPAG");
            X3Table Table = pWS.GetTable();
            if (Table != null)
            {
                foreach (X3TableLine Ligne in Table.Lines)
                {
                    string fonctionCode = Ligne.Get("XCODE");
                    string libelleFonctionBouton = Ligne.Get("XLIB");
                    // User.Current must be set before this runs; a forbidden code is skipped
                    // without using up a key.
                    if (!User.Current.ForbiddenFunctions.Contains(fonctionCode))
                    {
                        AddMenuEntry(menuEntryDictionary, fonctionCode, libelleFonctionBouton);
                    }
                }
            }
            return menuEntryDictionary;
        }

        protected virtual void AddMenuEntry(Dictionary<int, MenuEntry> menuEntryDictionary, string functionCode, string functionDesignation)
        {
            if (NavigationManager.ContainsFunction(functionCode))
            {
                var menuEntry = new MenuEntry();
                menuEntry.FunctionName = functionCode;
                menuEntry.Label = functionDesignation;
                // Using Count as the key keeps keys contiguous: with three accepted entries they
                // are 0, 1 and 2, however many lines were skipped before or between them.
                menuEntryDictionary.Add(menuEntryDictionary.Count, menuEntry);
            }
        }
    }
}
