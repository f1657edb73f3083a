/*
 * Wraps pallet operations as calls to remote functions. Each method fills a SubProgSimpleParams
 * with the current user's code and site, and usually the pallet code. It then runs a named
 * WebService through VerticalApp.WebServiceServerManager.Execute and, where a result is needed,
 * reads it back from the same WebService object after Execute returns. The class keeps no state
 * between calls, so its methods need no set order, and every pallet it returns is built by
 * PalletFactory.
 */
using System;
using System.Collections.Generic;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.exceptions;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.services.factories;
using com.jallarel.dotnet.stocksrf.services.interfaces;

namespace com.jallarel.dotnet.stocksrf.services
{
    public class PalletService : IPalletService
    {
        #region Public constants
        /// <summary>
        /// String key exposed for other code; nothing in this class reads it.
        /// </summary>
        public static string PalletServiceKey = "PalletServiceKey";
        #endregion

        public PalletService()
        {
        }

        public virtual void Cancellation(Pallet pallet, Location destinationLocation, bool isNorme128)
        {
            SubProgSimpleParams param = new SubProgSimpleParams();
            param.Set("XUSER", User.Current.Code);
            param.Set("XFCY", User.Current.Site.Code);
            param.Set("XPALNUM", pallet.Code);
            // A null destination is sent as an empty string rather than left out, so XEMPDES is
            // always present in the call.
            param.Set("XEMPDES", (destinationLocation != null ? destinationLocation.Code : string.Empty));
            // isNorme128 becomes the text flag "2" when true and "1" when false; IsAlreadyPrepared
            // encodes XTF128 the same way.
            param.Set("XTF128", (isNorme128 ? "2" : "1"));
            WebService wsAnnulerPalletPrepare = new WebService("XANUPALPRE", param);
            VerticalApp.WebServiceServerManager.Execute(wsAnnulerPalletPrepare);
        }

        public virtual bool IsAlreadyPrepared(Pallet pallet, PreparationSheet preparationSheet, bool isNorme128)
        {
            SubProgSimpleParams param = new SubProgSimpleParams();
            param.Set("XUSER", User.Current.Code);
            param.Set("XFCY", User.Current.Site.Code);
            param.Set("XPALNUM", pallet.Code);
            param.Set("XPRHNUM", preparationSheet.NumeroBonPreparation);
            param.Set("XTF128", (isNorme128 ? "2" : "1"));
            WebService wsPalletIsPrepared = new WebService("XDEJAPREP", param);
            VerticalApp.WebServiceServerManager.Execute(wsPalletIsPrepared);
            // The answer is read from the XPREP field of the same WebService object, so it is only
            // meaningful after Execute has run on it.
            return wsPalletIsPrepared.GetBoolean("XPREP");
        }

        public virtual void PrintSscc(Pallet pallet, int pNombreEditions, TransactionRfBase transaction)
        {
            SubProgSimpleParams param = new SubProgSimpleParams();
            param.Set("XUSER", User.Current.Code);
            // The site goes under XSITE here, while Cancellation and IsAlreadyPrepared send it as
            // XFCY.
            param.Set("XSITE", User.Current.Site.Code);
            param.Set("XCODZONE", User.Current.Site.Zone);
            param.Set("XPALNUM", pallet.Code);
            param.Set("XTRANSACRF", transaction.Code);
            // The count is sent as text here, whereas PrintStartSscc passes the int itself for
            // XNBR.
            param.Set("XNBR", Convert.ToString(pNombreEditions));
            WebService wsImprimerEtiquetteSSCC = new WebService("XIMPRIMETQ", param);
            VerticalApp.WebServiceServerManager.Execute(wsImprimerEtiquetteSSCC);
        }

        public virtual List<Pallet> GetInProgressPalletList(PreparationSheet preparationSheet)
        {
            SubProgSimpleParams param = new SubProgSimpleParams();
            param.Set("XUSER", User.Current.Code);
            param.Set("XSITE", User.Current.Site.Code);
            param.Set("XPRHNUM", preparationSheet.NumeroBonPreparation);
            WebService wsInProgressPalletList = new WebService("XSPREPRIS", param);
            VerticalApp.WebServiceServerManager.Execute(wsInProgressPalletList);
            List<Pallet> palletList = new List<Pallet>();
            X3Table table = wsInProgressPalletList.GetTable();
            // A missing result table yields an empty list rather than null; each table line's
            // XSSCC value becomes one pallet, always placed on the current user's site.
            if(table != null)
            {
                foreach (X3TableLine line in table.Lines)
                {
                    Pallet pallet = PalletFactory.New(line.Get("XSSCC"), User.Current.Site);
                    palletList.Add(pallet);
                }
            } 
            return palletList;
        }

        public virtual void PrintStartSscc(Pallet pallet, Site pSite, TransactionRfBase transaction, int pNombreEditions)
        {
            SubProgSimpleParams param = new SubProgSimpleParams();
            param.Set("XUSER", Convert.ToString(User.Current.Code));
            // The site comes from pSite, but the zone on the next line still comes from the
            // current user's site, so the two can differ.
            param.Set("XSITE", pSite.Code);
            param.Set("XCODZONE", User.Current.Site.Zone);
            // A null pallet or transaction is sent as an empty string instead of failing.
            param.Set("XPALNUM", (pallet != null ? pallet.Code : string.Empty));
            param.Set("XTRANSAC", (transaction != null ? transaction.Code : string.Empty));
            // The enum has no explicit values, so DebutSscc casts to 1 (Default 0, DebutSscc 1,
            // FinSscc 2, SurConditionnement 3).
            param.Set("XFLGDEBFIN", (int)LabelSituation.DebutSscc);
            param.Set("XNBR", pNombreEditions);
            WebService wsImprimerEtiquetteSSCC = new WebService("XPRTSSCC", param);
            VerticalApp.WebServiceServerManager.Execute(wsImprimerEtiquetteSSCC);
        }

        public virtual Pallet GenerateNewSscc(Site site)
        {
            SubProgSimpleParams param = new SubProgSimpleParams();
            param.Set("XUSER", User.Current.Code);
            param.Set("XSITE", site.Code);
            param.Set("XCODZONE", User.Current.Site.Zone);
            WebService wsGenerateSscc = new WebService("XNEWSSCC", param);
            VerticalApp.WebServiceServerManager.Execute(wsGenerateSscc);
            // The new code is the XNUM field of the call's result, and the pallet is tied to the
            // site passed in, not necessarily the user's own site.
            return PalletFactory.New(wsGenerateSscc.GetField("XNUM"), site);
        }

        public virtual bool IsSSCCPrintedOnGeneration()
        {
            // Purely local with no remote call: true unless the current user's forbidden functions
            // contain "003".
            return !User.Current.ForbiddenFunctions.Contains("003");
        }

        /// <summary>
        /// Only DebutSscc is used in this class, as the XFLGDEBFIN value in PrintStartSscc.
        /// </summary>
        protected enum LabelSituation
        {
            Default,
            DebutSscc,
            FinSscc,
            SurConditionnement
        }
    }
}
