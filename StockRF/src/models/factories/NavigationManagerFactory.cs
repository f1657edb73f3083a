/*
 * Creates NavigationManager objects from Prism's navigation and page-dialog services. Every call
 * goes through a static factory instance, so a subclass installed by ChangeImplementation can
 * supply a different NavigationManager.
 */
using Prism.Navigation;
using System;
using Prism.Services;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    /// <summary>
    /// Factory for an Instance of NavigationManager
    /// </summary>
    public class NavigationManagerFactory
    {
        private static NavigationManagerFactory m_CurrentFactory = new NavigationManagerFactory();
        public static void ChangeImplementation(NavigationManagerFactory pNewFactory)
        {
            if (pNewFactory == null)
            {
                throw new ArgumentNullException();
            }
            m_CurrentFactory = pNewFactory;
        }


        public static NavigationManager New(INavigationService navigationService, IPageDialogService pageDialogService)
        {
            return m_CurrentFactory.CreateNew(navigationService, pageDialogService);
        }

        /// <summary>
        /// Both services are handed to the constructor here without any check of their own.
        /// </summary>
        protected virtual NavigationManager CreateNew(INavigationService navigationService, IPageDialogService pageDialogService)
        {

            return new NavigationManager(navigationService, pageDialogService);
        }
    }
}
