/*
 * Creates Pallet objects through one of three constructors, always by way of the static factory
 * instance set by ChangeImplementation. One constructor takes lines, a location and the pHomog
 * flag, one takes only a code and a site, and one takes a site and print settings. Subclasses can
 * override any of the protected CreateNew overloads.
 */
using System;
using System.Collections.Generic;
using com.jallarel.dotnet.stocksrf;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    public class PalletFactory
    {
        private static PalletFactory m_CurrentFactory = new PalletFactory();

        public static void ChangeImplementation(PalletFactory pNewFactory)
        {
            if (pNewFactory == null)
            {
                throw new ArgumentNullException();
            }
            m_CurrentFactory = pNewFactory;
        }

        public static Pallet New(string pCodePalette, Site pSite, List<StockLine> pLignes, Location pEmplacement, bool pHomog)
        {
            return m_CurrentFactory.CreateNew(pCodePalette, pSite, pLignes, pEmplacement, pHomog);
        }

        public static Pallet New(string pCodePalette, Site pSite)
        {
            return m_CurrentFactory.CreateNew(pCodePalette, pSite);
        }

        public static Pallet New(Site pSite, bool pImprime, string pEtatImpression, int pNombreEditions)
        {
            return m_CurrentFactory.CreateNew(pSite, pImprime, pEtatImpression, pNombreEditions);
        }

        protected virtual Pallet CreateNew(string pCodePalette, Site pSite, List<StockLine> pLignes, Location pEmplacement, bool pHomog)
        {
            return new Pallet(pCodePalette, pSite, pLignes, pEmplacement, pHomog);
        }

        protected virtual Pallet CreateNew(string pCodePalette, Site pSite)
        {
            return new Pallet(pCodePalette, pSite);
        }

        protected virtual Pallet CreateNew(Site pSite, bool pImprime, string pEtatImpression, int pNombreEditions)
        {
            // Unlike the matching OverPackingFactory overload, this one calls no service; the site
            // and print settings go straight to the Pallet constructor.
            return new Pallet(pSite, pImprime, pEtatImpression, pNombreEditions);
        }
    }
}
