/*
 * Builds PreparationSheet objects through a swappable factory instance held in a static field:
 * callers use the static New overloads, and a subclass installed with ChangeImplementation can
 * override the protected CreateNew methods. Two lookups call a remote subprogram through a
 * WebService. One turns a scanned sheet number into a fully populated sheet with an optional
 * pallet in progress, and the other lists the sheets tied to a pallet. Both send the current user,
 * site, role and option codes, execute the call and read named result fields; a bad date field is
 * rethrown as a FormatWebServiceException.
 */
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stockrf.webservices.exceptions;
using com.jallarel.dotnet.stocksrf.conversion;
using System;
using System.Collections.Generic;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    public class PreparationSheetFactory
    {
        /// <summary>
        /// A null argument throws ArgumentNullException and leaves the current factory unchanged.
        /// </summary>
        public static void ChangeImplementation(PreparationSheetFactory pNewFactory)
        {
            if (pNewFactory != null)
            {
                m_CurrentFactory = pNewFactory;
                return;
            }

            throw new ArgumentNullException();
        }

        /// <summary>
        /// Each static entry point forwards its arguments unchanged to the matching virtual method
        /// on the current factory, so changing behaviour needs only a subclass plus one
        /// ChangeImplementation call.
        /// </summary>
        public static PreparationSheet New(string pNumeroBonPreparation)
        {
            return m_CurrentFactory.CreateNew(pNumeroBonPreparation);
        }

        public static PreparationSheet New(string pNumeroBonPreparation, string pCodePreparation, DateTime pDateLivraison, DateTime pDateExpedition, string pCodePreparateur, string pDesignationPreparateur, Customer pClient, Address pAddress, string pCommentaire, string pCommentairePied, string pBonLivraison, string pFormuleEvaluee)
        {
            return m_CurrentFactory.CreateNew(pNumeroBonPreparation, pCodePreparation, pDateLivraison, pDateExpedition, pCodePreparateur, pDesignationPreparateur, pClient, pAddress, pCommentaire, pCommentairePied, pBonLivraison, pFormuleEvaluee);
        }

        public static PreparationSheet New(string pNumeroBonPreparation, DateTime pDateExpedition, Customer pClientLivre, Address pAddress, int pNombreDeLigneDetail)
        {
            return m_CurrentFactory.CreateNew(pNumeroBonPreparation, pDateExpedition, pClientLivre, pAddress, pNombreDeLigneDetail);
        }

        public static PreparationSheet New(string pNumeroBonPreparation, DateTime pDateExpedition, Customer pClientLivre, Address pAddress, int pNombreDeLigneDetail, PreparationSheet.DocumentTypes pTypeDocument, Carrier pTransporteur)
        {
            return m_CurrentFactory.CreateNew(pNumeroBonPreparation, pDateExpedition, pClientLivre, pAddress, pNombreDeLigneDetail, pTypeDocument, pTransporteur);
        }

        public static PreparationSheet GetPreparationSheetFromScan(string scan)
        {
            return m_CurrentFactory.DoGetPreparationSheetFromScan(scan);
        }

        public static List<PreparationSheet> GetPreparationSheetListFromPallet(Pallet pallet) { return m_CurrentFactory.DoGetPreparationSheetListFromPallet(pallet); }

        /// <summary>
        /// The default implementations call the PreparationSheet constructors directly; override
        /// them to change what the static New overloads return.
        /// </summary>
        protected virtual PreparationSheet CreateNew(string pNumeroBonPreparation)
        {
            return new PreparationSheet(pNumeroBonPreparation);
        }

        protected virtual PreparationSheet CreateNew(string pNumeroBonPreparation, string pCodePreparation, DateTime pDateLivraison, DateTime pDateExpedition, string pCodePreparateur, string pDesignationPreparateur, Customer pClient, Address pAddress, string pCommentaire, string pCommentairePied, string pBonLivraison, string pFormuleEvaluee)
        {
            return new PreparationSheet(pNumeroBonPreparation, pCodePreparation, pDateLivraison, pDateExpedition, pCodePreparateur, pDesignationPreparateur, pClient, pAddress, pCommentaire, pCommentairePied, pBonLivraison, pFormuleEvaluee);
        }

        protected virtual PreparationSheet CreateNew(string pNumeroBonPreparation, DateTime pDateExpedition, Customer pClientLivre, Address pAddress, int pNombreDeLigneDetail)
        {
            return new PreparationSheet(pNumeroBonPreparation, pDateExpedition, pClientLivre, pAddress, pNombreDeLigneDetail);
        }

        protected virtual PreparationSheet CreateNew(string pNumeroBonPreparation, DateTime pDateExpedition, Customer pClientLivre, Address pAddress, int pNombreDeLigneDetail, PreparationSheet.DocumentTypes pTypeDocument, Carrier pTransporteur)
        {
            return new PreparationSheet(pNumeroBonPreparation, pDateExpedition, pClientLivre, pAddress, pNombreDeLigneDetail, pTypeDocument, pTransporteur);
        }

        /// <summary>
        /// Starts as a plain PreparationSheetFactory, so the static methods work before any
        /// ChangeImplementation call.
        /// </summary>
        private static PreparationSheetFactory m_CurrentFactory = new PreparationSheetFactory();



        /// <summary>
        /// The scan string itself becomes the sheet number of the result; the other fields come
        /// from what subprogram XSCTLBPRE returns.
        /// </summary>
        protected virtual PreparationSheet DoGetPreparationSheetFromScan(string scan)
        {
            // Construction du sous-programme
            SubProgSimpleParams lSubProgSimpleParams = new SubProgSimpleParams();
            lSubProgSimpleParams.Set("XUSER", User.Current.Code);
            lSubProgSimpleParams.Set("XSITE", User.Current.Site.Code);
            lSubProgSimpleParams.Set("XROLE", NavigationManager.CurrentRole.Code);
            lSubProgSimpleParams.Set("XOPTION", NavigationManager.CurrentOption.Code);
            lSubProgSimpleParams.Set("XPRHNUM", scan);

            WebService lService = new WebService("XSCTLBPRE", lSubProgSimpleParams);
            VerticalApp.WebServiceServerManager.Execute(lService);

            // Récuperation du contenu
            Customer lCustomer = CustomerFactory.New(lService.GetField("XBPCORD"), lService.GetField("XBPCNAM"));
            Address lAddress = AddressFactory.New(lService.GetField("XPOSCOD"), lService.GetField("XCTY"));

            string lSHPDOC = lService.GetField("XSDHNUM");
            string lPRECOD = lService.GetField("XPRECOD");
            string lPREUSR = lService.GetField("XPREUSR");
            string lDESUSR = lService.GetField("XDESUSR");
            Pallet lPallet = null;

            DateTime lSHIDAT, lDLVDAT;
            // Both dates are converted in one try block, so a failure in either one reports both
            // field names in the wrapped exception.
            try
            {
                lSHIDAT = DateConvert.StringToDate(lService.GetField("XSHIDAT"));
                lDLVDAT = DateConvert.StringToDate(lService.GetField("XDLVDAT"));
            }
            catch (FormatException pFormatException)
            {
                throw new FormatWebServiceException("XSCTLBPRE", lSubProgSimpleParams, lService.Result, new string[] { "XSHIDAT", "XDLVDAT" }, pFormatException);
            }

            string lCommentaire = lService.GetField("XCOMMEN");
            string lCommentairePied = lService.GetField("XCOMMENP");
            // A null or empty XPRPSSCC value leaves lPallet null, so PalletInProgress is set only
            // when the service returns a pallet code, built on the current user's site.
            string lOpePSSCC = lService.GetField("XPRPSSCC");

            //Contrôle palette
            if (!string.IsNullOrEmpty(lOpePSSCC))
            {
                lPallet = PalletFactory.New(lOpePSSCC, User.Current.Site);
            }

            // This goes through the static New rather than this.CreateNew, so the current factory
            // builds the sheet even if it is not this instance; the delivery date precedes the
            // shipping date, and string.Empty fills the last argument.
            PreparationSheet lPreparationSheet = New(scan, lPRECOD, lDLVDAT, lSHIDAT, lPREUSR, lDESUSR, lCustomer, lAddress, lCommentaire, lCommentairePied, lSHPDOC, string.Empty);
            lPreparationSheet.PalletInProgress = lPallet;

            return lPreparationSheet;
        }


        /// <summary>
        /// The pallet is sent by pallet.Code, so a null pallet throws NullReferenceException before
        /// any service call.
        /// </summary>
        public virtual List<PreparationSheet> DoGetPreparationSheetListFromPallet(Pallet pallet)
        {
            // Récupérer les bons de préparation depuis palette (via sous prog)
            SubProgSimpleParams lSubProgSimpleParams = new SubProgSimpleParams();
            lSubProgSimpleParams.Set("XUSER", User.Current.Code);
            lSubProgSimpleParams.Set("XFCY", User.Current.Site.Code);
            lSubProgSimpleParams.Set("XROLE", NavigationManager.CurrentRole.Code);
            lSubProgSimpleParams.Set("XOPTION", NavigationManager.CurrentOption.Code);
            lSubProgSimpleParams.Set("XPALNUM", pallet.Code);

            WebService lService = new WebService("XCTRPALPRE", lSubProgSimpleParams);
            VerticalApp.WebServiceServerManager.Execute(lService);
            // This count, not the number of table lines, decides how much data each sheet
            // receives.
            int lNbLig = lService.GetInt32("XNBLIGS");
            DateTime DLVDAT;
            try
            {
                // The XSHIDAT value fills the five-argument New's date parameter, which that
                // overload names pDateExpedition.
                DLVDAT = DateConvert.StringToDate(lService.GetField("XSHIDAT"));
            }
            catch (FormatException pFormatException)
            {
                throw new FormatWebServiceException("XCTRPALPRE", lSubProgSimpleParams, lService.Result, new string[] { "XSHIDAT" }, pFormatException);
            }
            Customer lCustomer = CustomerFactory.New(lService.GetField("XBPCORD"), lService.GetField("XBPCNAM"));
            Address lAddress = AddressFactory.New(lService.GetField("XPOSCOD"), lService.GetField("XCTY"));
            Location lLocation = LocationFactory.New(lService.GetField("XLOCPRO"));

            List<PreparationSheet> lList = new List<PreparationSheet>();

            // A null table yields an empty list rather than null.
            X3Table lTable = lService.GetTable();
            if (lTable != null)
            {
                foreach (X3TableLine lLine in lTable.Lines)
                {
                    PreparationSheet lPreparationSheet;
                    // With XNBLIGS = 1, each line gives a sheet with the date, customer, address,
                    // zero detail lines and the preparation location; with XNBLIGS = 3, each line
                    // gives a sheet carrying only its number. If the count is 1 but the table has
                    // several lines, those sheets share the same customer, address and location
                    // objects.
                    if (lNbLig == 1)
                    {
                        lPreparationSheet = New(lLine.Get("XLISPRH"), DLVDAT, lCustomer, lAddress, 0);
                        lPreparationSheet.EmplacementPreparation = lLocation;
                    }
                    else
                    {
                        lPreparationSheet = New(lLine.Get("XLISPRH"));
                    }

                    lList.Add(lPreparationSheet);
                }
            }

            return lList;
        }
    }
}
