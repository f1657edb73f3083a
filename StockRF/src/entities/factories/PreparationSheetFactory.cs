/*
 * Creates preparation sheets through a replaceable factory instance, either from given values or
 * by querying the web service layer. Every public static New overload and getter forwards to
 * m_CurrentFactory, so a subclass installed with ChangeImplementation can override the protected
 * virtual CreateNew and Do methods for all callers. The two getters fill a SubProgSimpleParams set
 * from the current user and execute a named WebService through
 * VerticalApp.WebServiceServerManager. They then read fields or a table from the response and turn
 * them into Customer, Location and date values before creating sheets. They need User.Current and
 * its Site to be set before they are called.
 */
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stockrf.webservices.exceptions;
using com.jallarel.dotnet.stocksrf.conversion;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using System;
using System.Collections.Generic;

namespace com.jallarel.dotnet.stocksrf.entities.factories
{
    /// <summary>
    /// Fabrique de bons de préparation.
    /// </summary>
    public class PreparationSheetFactory
    {
        /// <summary>
        /// Factory to use.
        /// </summary>
        private static PreparationSheetFactory m_CurrentFactory = new PreparationSheetFactory();

        /// <summary>
        /// Change implementation of the factory
        /// </summary>
        /// <param name="pNewFactory">New implementation of the gestion</param>
        public static void ChangeImplementation(PreparationSheetFactory pNewFactory)
        {
            // A null replacement is rejected and the previous factory stays in place, so
            // m_CurrentFactory is never null.
            if (pNewFactory != null)
            {
                m_CurrentFactory = pNewFactory;
            }
            else
            {
                throw new ArgumentNullException();
            }
        }

        /// <summary>
        /// Builds a sheet from its number alone. The pallet lookup uses the same single-number
        /// CreateNew when XNBLIGS is not 1.
        /// </summary>
        public static PreparationSheet New(String pNumeroBonPreparation)
        {
            return
                m_CurrentFactory.CreateNew(
                    pNumeroBonPreparation);
        }

        /// <summary>
        /// Header form with preparation code, delivery and shipment dates, preparer code and name,
        /// and customer. It carries no comments.
        /// </summary>
        public static PreparationSheet New(String pNumeroBonPreparation,
                                            String pCodePreparation,
                                            DateTime pDateLivraison,
                                            DateTime pDateExpedition,
                                            String pCodePreparateur,
                                            String pDesignationPreparateur,
                                            Customer pClient)
        {
            return
                m_CurrentFactory.CreateNew(
                    pNumeroBonPreparation,
                    pCodePreparation,
                    pDateLivraison,
                    pDateExpedition,
                    pCodePreparateur,
                    pDesignationPreparateur,
                    pClient);
        }

        /// <summary>
        /// Adds the header comment and the footer comment to the seven-value form.
        /// </summary>
        public static PreparationSheet New(String pNumeroBonPreparation,
                                            String pCodePreparation,
                                            DateTime pDateLivraison,
                                            DateTime pDateExpedition,
                                            String pCodePreparateur,
                                            String pDesignationPreparateur,
                                            Customer pClient,
                                            String pCommentaire,
                                            String pCommentairePied)
        {
            return
                m_CurrentFactory.CreateNew(
                    pNumeroBonPreparation,
                    pCodePreparation,
                    pDateLivraison,
                    pDateExpedition,
                    pCodePreparateur,
                    pDesignationPreparateur,
                    pClient,
                    pCommentaire,
                    pCommentairePied);
        }

        /// <summary>
        /// Full form that also takes the delivery note number and an evaluated formula. The scan
        /// lookup uses the matching CreateNew and passes an empty formula.
        /// </summary>
        public static PreparationSheet New(String pNumeroBonPreparation,
                                            String pCodePreparation,
                                            DateTime pDateLivraison,
                                            DateTime pDateExpedition,
                                            String pCodePreparateur,
                                            String pDesignationPreparateur,
                                            Customer pClient,
                                            String pCommentaire,
                                            String pCommentairePied,
                                            String pBonLivraison,
                                            String pFormuleEvaluee)
        {
            return
                m_CurrentFactory.CreateNew(
                    pNumeroBonPreparation,
                    pCodePreparation,
                    pDateLivraison,
                    pDateExpedition,
                    pCodePreparateur,
                    pDesignationPreparateur,
                    pClient,
                    pCommentaire,
                    pCommentairePied,
                    pBonLivraison,
                    pFormuleEvaluee);
        }

        /// <summary>
        /// Short form for pallet content: number, shipment date, delivered customer and the count
        /// of detail lines.
        /// </summary>
        public static PreparationSheet New(String pNumeroBonPreparation,
                                           DateTime pDateExpedition,
                                           Customer pClientLivre,
                                           Int32 pNombreDeLigneDetail)
        {
            return
                m_CurrentFactory.CreateNew(
                    pNumeroBonPreparation,
                    pDateExpedition,
                    pClientLivre,
                    pNombreDeLigneDetail);
        }

        /// <summary>
        /// Same as the short form, plus a document type and a carrier.
        /// </summary>
        public static PreparationSheet New(String pNumeroBonPreparation,
                                           DateTime pDateExpedition,
                                           Customer pClientLivre,
                                           Int32 pNombreDeLigneDetail,
                                           PreparationSheet.DocumentTypes pTypeDocument,
                                           Carrier pTransporteur)
        {
            return
                m_CurrentFactory.CreateNew(
                    pNumeroBonPreparation,
                    pDateExpedition,
                    pClientLivre,
                    pNombreDeLigneDetail,
                    pTypeDocument,
                    pTransporteur);
        }

        #region getter
        /// <summary>
        /// Looks up a scanned preparation number through the web service. Routing through
        /// m_CurrentFactory lets a replaced factory supply its own lookup.
        /// </summary>
        public static PreparationSheet GetPreparationSheetFromScan(String scan)
        {
            return
                m_CurrentFactory.DoGetPreparationSheetFromScan(scan);
        }

        /// <summary>
        /// Lists the sheets on a pallet through the web service, also routed through
        /// m_CurrentFactory.
        /// </summary>
        public static List<PreparationSheet> GetPreparationSheetListFromPallet(Pallet pallet)
        {
            return
                m_CurrentFactory.DoGetPreparationSheetListFromPallet(pallet);
        }
        #endregion

        #region Created Methods.
        /// <summary>
        /// Protected Method, Create a new preparation sheet.
        /// </summary>
        /// <returns></returns>
        protected virtual PreparationSheet CreateNew(String pNumeroBonPreparation)
        {
            // The default creation methods pass their arguments unchanged and in the same order to
            // the PreparationSheet constructor. Overrides can change what gets built.
            return new PreparationSheet(pNumeroBonPreparation);
        }

        /// <summary>
        /// Protected Method, Create a new preparation sheet.
        /// </summary>
        /// <returns></returns>
        protected virtual PreparationSheet CreateNew(String pNumeroBonPreparation,
                                                     String pCodePreparation,
                                                     DateTime pDateLivraison,
                                                     DateTime pDateExpedition,
                                                     String pCodePreparateur,
                                                     String pDesignationPreparateur,
                                                     Customer pClient)
        {
            return new PreparationSheet(pNumeroBonPreparation,
                                        pCodePreparation,
                                        pDateLivraison,
                                        pDateExpedition,
                                        pCodePreparateur,
                                        pDesignationPreparateur,
                                        pClient);
        }

        protected virtual PreparationSheet CreateNew(String pNumeroBonPreparation,
                                                     String pCodePreparation,
                                                     DateTime pDateLivraison,
                                                     DateTime pDateExpedition,
                                                     String pCodePreparateur,
                                                     String pDesignationPreparateur,
                                                     Customer pClient,
                                                     String pCommentaire,
                                                     String pCommentairePied)
        {
            return new PreparationSheet(pNumeroBonPreparation,
                                        pCodePreparation,
                                        pDateLivraison,
                                        pDateExpedition,
                                        pCodePreparateur,
                                        pDesignationPreparateur,
                                        pClient,
                                        pCommentaire,
                                        pCommentairePied);
        }

        protected virtual PreparationSheet CreateNew(String pNumeroBonPreparation,
                                                     String pCodePreparation,
                                                     DateTime pDateLivraison,
                                                     DateTime pDateExpedition,
                                                     String pCodePreparateur,
                                                     String pDesignationPreparateur,
                                                     Customer pClient,
                                                     String pCommentaire,
                                                     String pCommentairePied,
                                                     String pBonLivraison,
                                                     String pFormuleEvaluee)
        {
            return new PreparationSheet(pNumeroBonPreparation,
                                        pCodePreparation,
                                        pDateLivraison,
                                        pDateExpedition,
                                        pCodePreparateur,
                                        pDesignationPreparateur,
                                        pClient,
                                        pCommentaire,
                                        pCommentairePied,
                                        pBonLivraison,
                                        pFormuleEvaluee);
        }

        protected virtual PreparationSheet CreateNew(String pNumeroBonPreparation,
                                           DateTime pDateExpedition,
                                           Customer pClientLivre,
                                           Int32 pNombreDeLigneDetail)
        {
            return new PreparationSheet(pNumeroBonPreparation,
                                        pDateExpedition,
                                        pClientLivre,
                                        pNombreDeLigneDetail);
        }

        protected virtual PreparationSheet CreateNew(String pNumeroBonPreparation,
                                           DateTime pDateExpedition,
                                           Customer pClientLivre,
                                           Int32 pNombreDeLigneDetail,
                                           PreparationSheet.DocumentTypes pTypeDocument,
                                           Carrier pTransporteur)
        {
            return new PreparationSheet(pNumeroBonPreparation,
                                        pDateExpedition,
                                        pClientLivre,
                                        pNombreDeLigneDetail,
                                        pTypeDocument,
                                        pTransporteur);
        }

        protected virtual PreparationSheet DoGetPreparationSheetFromScan(String scan)
        {
            // Input for XSCTLBPRE: the current user and site codes, two empty values, and the
            // scanned number under XPRHNUM.
            SubProgSimpleParams lParams = new SubProgSimpleParams();
            lParams.Set("XUSER", User.Current.Code);
            lParams.Set("XSITE", User.Current.Site.Code);
            lParams.Set("XFILUSR", String.Empty);
            lParams.Set("XPRECODTRS", String.Empty);
            lParams.Set("XPRHNUM", scan);

            // Execute fills lCall with the response; every GetField below reads from it.
            WebService lCall = new WebService("XSCTLBPRE", lParams);
            VerticalApp.WebServiceServerManager.Execute(lCall);

            // The customer is built from ordering code, name, postal code and city. With the
            // default CustomerFactory, a code already seen returns the cached instance, so the
            // name, postal code and city in this response are not applied to it.
            Customer lCustomer = CustomerFactory.New(
                lCall.GetField("XBPCORD"),
                lCall.GetField("XBPCNAM"),
                lCall.GetField("XPOSCOD"),
                lCall.GetField("XCTY"));

            // XSDHNUM is kept as the delivery note number, XPRECOD becomes the preparation code,
            // and XPREUSR becomes the preparer code; see the CreateNew call below.
            String lNumDeBonPreparation = lCall.GetField("XSDHNUM");
            String lCodeDuPreparateur = lCall.GetField("XPRECOD");
            String lLogePreparateur = lCall.GetField("XPREUSR");
            String lNomPreparateur = lCall.GetField("XDESUSR");

            DateTime lDateExpedition, lDateLivraison;
            // Both dates must parse. A FormatException from either one becomes a
            // FormatWebServiceException carrying the program name, the parameters, the raw result
            // and both field names, so the bad field can be traced.
            try
            {
                lDateExpedition = DateConvert.StringToDate(lCall.GetField("XSHIDAT"));
                lDateLivraison = DateConvert.StringToDate(lCall.GetField("XDLVDAT"));
            }
            catch (FormatException e)
            {
                throw new FormatWebServiceException("XSCTLBPRE", lParams, lCall.Result, new string[] { "XSHIDAT", "XDLVDAT" }, e);
            }

            String lCommentaire = lCall.GetField("XCOMMEN");
            String lCommentairePied = lCall.GetField("XCOMMENP");

            // The scanned value, not XSDHNUM, becomes the sheet number. Arguments follow the
            // eleven-value CreateNew order, with the delivery date before the shipment date and an
            // empty evaluated formula. Calling m_CurrentFactory keeps a replaced factory in charge
            // of the object built.
            return
                m_CurrentFactory.CreateNew(
                    scan,
                    lCodeDuPreparateur,
                    lDateLivraison, lDateExpedition,
                    lLogePreparateur,
                    lNomPreparateur,
                    lCustomer, lCommentaire, lCommentairePied,
                    lNumDeBonPreparation,
                    String.Empty);
        }

        /// <summary>
        /// Asks XCTRPALPRE for the preparation sheets on a pallet and builds one sheet per returned
        /// table line. pallet must not be null, since its Code is read first.
        /// </summary>
        public virtual List<PreparationSheet> DoGetPreparationSheetListFromPallet(Pallet pallet)
        {
            SubProgSimpleParams lParams = new SubProgSimpleParams();
            lParams.Set("XUSER", User.Current.Code);
            // Here the site code goes under XFCY, while the scan lookup sends it as XSITE.
            lParams.Set("XFCY", User.Current.Site.Code);
            lParams.Set("XPALNUM", pallet.Code);

            WebService lCall = new WebService("XCTRPALPRE", lParams);
            VerticalApp.WebServiceServerManager.Execute(lCall);

            // XNBLIGS decides below how much detail each sheet receives.
            Int32 lNumberOfPurchaseRequistionLine = lCall.GetInt32("XNBLIGS");

            DateTime lDateExpedition;
            // The shipment date is parsed before the table is checked, so a malformed XSHIDAT
            // fails the call even when no lines come back. The error names only XSHIDAT.
            try
            {
                lDateExpedition = DateConvert.StringToDate(lCall.GetField("XSHIDAT"));
            }
            catch (FormatException e)
            {
                throw new FormatWebServiceException("XCTRPALPRE", lParams, lCall.Result, new string[] { "XSHIDAT" }, e);
            }

            // Only code and name are given. With the default CustomerFactory, a customer already
            // cached for the code is returned unchanged.
            Customer lCustomerOrder = CustomerFactory.New(
                lCall.GetField("XBPCORD"),
                lCall.GetField("XBPCNAM"));

            // The preparation location comes from XLOCPRO and is attached only in the single-line
            // case below.
            Location lPreparationLocation = LocationFactory.New(lCall.GetField("XLOCPRO"));

            List<PreparationSheet> preparationSheetList = new List<PreparationSheet>();

            X3Table lTable = lCall.GetTable();
            // A response without a table yields an empty list.
            if (lTable != null)
            {
                foreach (X3TableLine tableLine in lTable.Lines)
                {
                    PreparationSheet preparationSheet;
                    // When XNBLIGS is exactly 1, each line becomes a sheet with the shipment date,
                    // the ordering customer, 0 detail lines and the preparation location. For any
                    // other count, including 0, sheets carry only their XLISPRH number. Example:
                    // XNBLIGS = 1 with two table lines gives two fully set sheets, while XNBLIGS =
                    // 3 gives sheets that hold only their numbers.
                    if (lNumberOfPurchaseRequistionLine == 1)
                    {
                        preparationSheet = m_CurrentFactory.CreateNew(tableLine.Get("XLISPRH"), lDateExpedition, lCustomerOrder, 0);
                        preparationSheet.EmplacementPreparation = lPreparationLocation;
                    }
                    else
                    {
                        preparationSheet = m_CurrentFactory.CreateNew(tableLine.Get("XLISPRH"));
                    }

                    // Sheets are added in table line order.
                    preparationSheetList.Add(preparationSheet);
                }
            }

            return preparationSheetList;
        }
        #endregion
    }
}
