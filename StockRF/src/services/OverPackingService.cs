/*
 * Manages an overpacking and the subpackings it contains, partly in memory and partly through
 * server calls made via VerticalApp.WebServiceServerManager. Local edits change the overpacking's
 * Elements dictionary, which is keyed by subpacking code; Save then sends that whole dictionary to
 * the server. Save writes per-line results and refusals back onto the same subpacking objects.
 * Validate, Cancel and Unvalidate all funnel into one XVALSSCC call and differ only in the flags
 * they send. Several lookups reuse the XSSCCS call, which takes one table line with an XFLG value.
 * Save and Print read User.Current, so a user must be logged in first.
 */
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.exceptions;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.translations;
using User = com.jallarel.dotnet.stocksrf.models.User;
using System.Collections.Generic;
using System.Linq;

namespace com.jallarel.dotnet.stocksrf.services
{
    public class OverPackingService : IOverPackingService
    {

        /// <summary>
        /// Check if overpacking is validated in X3
        /// </summary>
        /// <param name="overpacking"></param>
        /// <returns></returns>
        public virtual bool IsOverPackingValidated(OverPacking overpacking)
        {
            /////////////////////////////////////////////////////////////////
            ///Web service call
            ///
            SubProgSimpleParams subProgParams;

            subProgParams = new SubProgSimpleParams();
            subProgParams.Set("XSCAN", overpacking.Code); // Ssc code
            // The table holds a single line whose XFLG carries the integer for the Valide state.
            // GetSubPackingDictionary and ExistePalettisationEnCours send the same call with XFLG
            // 0 and 1.
            subProgParams.Table = new X3Table(30, "E2");
            X3TableLine ligne = new X3TableLine();
            ligne.Add("XFLG", OverPacking.GetIntFromEtat(OverPacking.Etat.Valide));
            subProgParams.Table.Add(ligne);

            WebService ws = new WebService("XSSCCS", subProgParams);
            VerticalApp.WebServiceServerManager.Execute(ws);
            // The overpacking counts as validated as soon as the server returns at least one line.
            return ws.GetTable().Lines.Count > 0;
        }

        /// <summary>
        /// Validation de la palettisation
        /// </summary>
        /// <param name="overPacking"></param>
        /// <param name="palletizationService"></param>
        /// <param name="destinationLocation">Localisation de destination</param>
        /// <param name="destinationOverpacking">Palette du dessus (pour mouvement comme sous-palette)</param>
        public virtual void Validate(OverPacking overPacking, IPalletizationService palletizationService, Location destinationLocation, OverPacking destinationOverpacking)
        {
            // Validate sends XSNS "1" and XFLGDEVAL "0", Cancel sends "0" and "0", and Unvalidate
            // sends "0" and "1" with no destination.
            this.ValidateOrCancel(overPacking, palletizationService, true, false, destinationLocation, destinationOverpacking);
        }

        /// <summary>
        /// Annulation de la palettisation
        /// </summary>
        /// <param name="overPacking"></param>
        /// <param name="palletizationService"></param>
        /// <param name="destinationLocation">Localisation de destination</param>
        /// <param name="destinationOverpacking">Palette du dessus (pour mouvement comme sous-palette)</param>
        public virtual void Cancel(OverPacking overPacking, IPalletizationService palletizationService, Location destinationLocation, OverPacking destinationOverpacking)
        {
            this.ValidateOrCancel(overPacking, palletizationService, false, false, destinationLocation, destinationOverpacking);
        }

        public virtual void Unvalidate(OverPacking overPacking, IPalletizationService palletizationService)
        {
            // Unlike Validate and Cancel, Unvalidate passes null for both destinations, so XLOCDES
            // and XPALDES go out as empty strings.
            this.ValidateOrCancel(overPacking, palletizationService, false, true, null, null);
        }

        /// <summary>
        /// Web service with palettization
        /// </summary>
        /// <param name="overpacking"></param>
        /// <param name="isValidated">wether we should validate or cancel</param>
        protected virtual void ValidateOrCancel(OverPacking overpacking, IPalletizationService palletizationService, bool isValidated, bool isSimpleDevalidation, Location destinationLocation, OverPacking destinationOverpacking)
        {
            /////////////////////////////////////////////////////////////////
            ///Web service call
            ///
            SubProgSimpleParams subProgParams;

            subProgParams = new SubProgSimpleParams();
            subProgParams.Set("XPP1", overpacking.Code);
            subProgParams.Set("XSNS", isValidated ? "1" : "0");
            // Each optional argument that is null is sent as an empty string instead. For example,
            // an absent palletization transaction gives XTRANSAC "". This lets null be passed for
            // the transaction, the location and the upper overpacking.
            subProgParams.Set("XTRANSAC", palletizationService.PalletizationTransaction == null ? string.Empty : palletizationService.PalletizationTransaction.Code);
            subProgParams.Set("XLOCDES", destinationLocation == null ? string.Empty : destinationLocation.Code);
            subProgParams.Set("XPALDES", destinationOverpacking == null ? string.Empty : destinationOverpacking.Code);
            subProgParams.Set("XFLGDEVAL", isSimpleDevalidation ? "1" : "0");
            WebService ws = new WebService("XVALSSCC", subProgParams);
            VerticalApp.WebServiceServerManager.Execute(ws);
        }

        /// <summary>
        /// Add a subpacking line in the overpacking
        /// </summary>
        /// <param name="overpacking"></param>
        /// <param name="subpacking">The line to add</param>
        public virtual void AddSubpackingline(OverPacking overpacking, SubPacking subpacking)
        {
            //Alert if overpacking contains subpacking already
            if (overpacking.Elements.ContainsKey(subpacking.Code))
            {
                // Adding a code that is already present is rejected with a localized
                // FunctionnalException, and the existing entry is left untouched.
                throw new FunctionnalException(message.ResourceManager.GetString("ElementAlreadyAdded", Config.SelectedLanguage));
            }

            //If no error, add element in overpacking list
            overpacking.Elements[subpacking.Code] = subpacking;

        }

        /// <summary>
        /// Delete a specific line in the subpacking
        /// </summary>
        /// <param name="overpacking"></param>
        /// <param name="subpackingCodeToDelete">The subpacking code to delete</param>
        public virtual void DeleteSubpackingLine(OverPacking overpacking, string subpackingCodeToDelete)
        {
            //Alert if overpacking doesn't contain subpacking
            if (!overpacking.Elements.ContainsKey(subpackingCodeToDelete))
            {
                // Deleting a code that is absent throws a localized FunctionnalException instead
                // of silently doing nothing.
                throw new FunctionnalException(message.ResourceManager.GetString("ElementNotInOverPackaging", Config.SelectedLanguage));
            }

            //Delete element in subpacking
            overpacking.Elements.Remove(subpackingCodeToDelete);
        }

        /// <summary>
        /// Save the Juxtaposition of the overpacking => Save in X3
        /// </summary>
        /// <param name="overpacking"></param>
        public virtual bool Save(OverPacking overpacking,IPalletizationService palletizationService)
        {
            /////////////////////////////////////////////////////////////////
            ///Web service call
            ///
            SubProgSimpleParams subProgParams;

            subProgParams = new SubProgSimpleParams();
            // User.Current must be set, and the palletization transaction must not be null here,
            // unlike in ValidateOrCancel. A null CurrentPackaging is passed to XPCK as null.
            subProgParams.Set("XSITE", User.Current.Site.Code);
            subProgParams.Set("XTRANSAC", palletizationService.PalletizationTransaction.Code);
            subProgParams.Set("XPP1", overpacking.Code);
            subProgParams.Set("XPCK", palletizationService.CurrentPackaging?.Code);
            // The document type and number are sent only when the palletization service holds a
            // document.
            if (palletizationService.Document != null)
            {
                subProgParams.Set("XVCRTYP", palletizationService.Document.Type.Code);
                subProgParams.Set("XVCRNUM", palletizationService.Document.Code);
            }
            subProgParams.Table = new X3Table(30, "E2");

            // Sends one table line per subpacking with its code and packaging code. Each
            // subpacking's transaction lines are cleared here, so after the call they hold only
            // this call's results.
            foreach (var subpacking in overpacking.Elements.Values)
            {
                var t = new X3TableLine();
                t.Add("XPP2", subpacking.Code);
                t.Add("XPCKLIN", subpacking.PackagingCode);
                subProgParams.Table.Add(t);

                subpacking.ElementsTransactionRF.Clear();
            }
            // When Elements is empty, a single line with the literal "[XDELLIN]" in XPP2 is sent
            // instead of an empty table.
            if (subProgParams.Table.Lines.Count.Equals(0))
            {
                var ptr = new X3TableLine();
                ptr.Add("XPP2", "[XDELLIN]");
                subProgParams.Table.Add(ptr);
            }

            WebService ws = new WebService("XCTRLSSCC", subProgParams);
            VerticalApp.WebServiceServerManager.Execute(ws);

            /////////////////////////////////////////////////////////////////
            ///Process web service return

            bool isEntete = true;
            int indexColumnPalSSCC = 0;
            int indexColumnPackLin = 0;
            bool isRefuseLine = false;

            // If the server returns no table, no line can be refused and Save returns true.
            if (ws.GetTable() != null)
            {
                foreach (X3TableLine dtr in ws.GetTable().Lines)
                {
                    // The ten generic columns are copied into a dictionary so that selected ones
                    // can be overwritten by column index before the transaction line is built.
                    var fields = new Dictionary<string, string>();
                    fields["XCOLONNE1"] = dtr.Get("XCOLONNE1");
                    fields["XCOLONNE2"] = dtr.Get("XCOLONNE2");
                    fields["XCOLONNE3"] = dtr.Get("XCOLONNE3");
                    fields["XCOLONNE4"] = dtr.Get("XCOLONNE4");
                    fields["XCOLONNE5"] = dtr.Get("XCOLONNE5");
                    fields["XCOLONNE6"] = dtr.Get("XCOLONNE6");
                    fields["XCOLONNE7"] = dtr.Get("XCOLONNE7");
                    fields["XCOLONNE8"] = dtr.Get("XCOLONNE8");
                    fields["XCOLONNE9"] = dtr.Get("XCOLONNE9");
                    fields["XCOLONNE10"] = dtr.Get("XCOLONNE10");

                    string pp2Ret = dtr.Get("XPP2RET");
                    string ppKey = dtr.Get("XPP2KEY");
                    string packLinRet = dtr.Get("XPCKLINRET");
                    bool refuse = dtr.GetBoolean("XSTATUTRET");
                    string errRet = dtr.Get("XERRRET");

                    //Titre des colonnes
                    if (isEntete)
                    {
                        // A column whose value equals one of the two ColumnConfig titles has its
                        // 1-based position remembered. Example: if XCOLONNE2 equals
                        // PalletizationSSCCColumn, indexColumnPalSSCC becomes 2.
                        for (int i = 1; i <= 10; i++)
                        {
                            if (fields["XCOLONNE" + i.ToString()] == ColumnConfig.PalletizationSSCCColumn)
                            {
                                indexColumnPalSSCC = i;
                            }
                            if (fields["XCOLONNE" + i.ToString()] == ColumnConfig.PalletizationLinePackagingColumn)
                            {
                                indexColumnPackLin = i;
                            }
                        }
                    }

                    //Edition du code PP2 à l'index de colonne correspondant
                    if (indexColumnPalSSCC > 0)
                    {
                        // With that example index of 2, XCOLONNE2 on this line is replaced by
                        // XPP2RET. An index of 0 means no matching title was found, and the
                        // columns are left as received.
                        fields["XCOLONNE" + indexColumnPalSSCC.ToString()] = pp2Ret;
                    }
                    //Edition du PackagingCode à l'index de colonne correspondant

                    if (indexColumnPackLin > 0)
                    {
                        fields["XCOLONNE" + indexColumnPackLin.ToString()] = packLinRet;
                    }

                    //Maj du sous emballage
                    if (overpacking.Elements.ContainsKey(ppKey))
                    {
                        // Only columns 3 to 10 go into the transaction line, followed by two nulls
                        // and the owning subpacking.
                        overpacking.Elements[ppKey].ElementsTransactionRF.Add(
                            new ElementTransactionRF(
                                                    fields["XCOLONNE3"],
                                                    fields["XCOLONNE4"],
                                                    fields["XCOLONNE5"],
                                                    fields["XCOLONNE6"],
                                                    fields["XCOLONNE7"],
                                                    fields["XCOLONNE8"],
                                                    fields["XCOLONNE9"],
                                                    fields["XCOLONNE10"],
                                                    null,
                                                    null,
                                                    overpacking.Elements[ppKey]));

                        // A refused line marks its subpacking with the refusal flag and the
                        // server's error text, and makes Save return false.
                        if (refuse)
                        {
                            overpacking.Elements[ppKey].RefuseParX3 = refuse;
                            overpacking.Elements[ppKey].MessageErreur = errRet;
                            isRefuseLine = true;
                        }
                    }
                }

                isEntete = false;
            }
            // Save returns true only when no returned line was refused.
            return !isRefuseLine;
        }

        /// <summary>
        /// Check if OverPacking already exist in Stock
        /// </summary>
        /// <param name="overPacking"></param>
        /// <returns></returns>
        public virtual bool IsOverPackingExistInStock(OverPacking overPacking)
        {
            /////////////////////////////////////////////////////////////////
            ///Web service call
            ///
            SubProgSimpleParams subProgParams;

            subProgParams = new SubProgSimpleParams();
            subProgParams.Set("XPP1", overPacking.Code);

            WebService ws = new WebService("XSSCCTLSTK", subProgParams);
            VerticalApp.WebServiceServerManager.Execute(ws);

            // The result is the XERR flag returned by XSSCCTLSTK, passed back unchanged.
            return ws.GetBoolean("XERR");
        }

        public virtual void Print(OverPacking overPacking, int pNombreEditions, TransactionRfBase transaction)
        {
            /////////////////////////////////////////////////////////////////
            ///Web service call
            ///
            SubProgSimpleParams subProgParams;

            subProgParams = new SubProgSimpleParams();
            // The user code, site and site zone all come from User.Current, so this call needs a
            // logged-in user with a site.
            subProgParams.Set("XUSER", User.Current.Code);
            subProgParams.Set("XSITE", User.Current.Site.Code);
            subProgParams.Set("XCODZONE", User.Current.Site.Zone);
            subProgParams.Set("XPALNUM", overPacking.Code);
            subProgParams.Set("XTRANSACRF", transaction.Code);
            // The copy count is sent as text; for example, 2 becomes "2".
            subProgParams.Set("XNBR", System.Convert.ToString(pNombreEditions));
            WebService ws = new WebService("XPRTSURCDT", subProgParams);
            VerticalApp.WebServiceServerManager.Execute(ws);
        }

        public virtual Dictionary<string, SubPacking> GetSubPackingDictionary(OverPacking overPacking)
        {
            /////////////////////////////////////////////////////////////////
            ///Web service call
            ///
            SubProgSimpleParams subProgParams;

            subProgParams = new SubProgSimpleParams();
            subProgParams.Set("XSCAN", overPacking.Code); // Ssc code
            subProgParams.Table = new X3Table(30, "E2");
            X3TableLine ligne = new X3TableLine();
            // XFLG 0 here, against the Valide state flag in IsOverPackingValidated and 1 in
            // ExistePalettisationEnCours.
            ligne.Add("XFLG", 0);
            subProgParams.Table.Add(ligne);

            WebService ws = new WebService("XSSCCS", subProgParams);
            VerticalApp.WebServiceServerManager.Execute(ws);

            /////////////////////////////////////////////////////////////////
            ///Process web service return
            ///
            Dictionary<string, SubPacking> returnSubpackings = new Dictionary<string, SubPacking>();

            var resultat = ws.GetTable();
            // A null result table gives an empty dictionary rather than an exception.
            if (resultat != null)
            {
                foreach (X3TableLine dtr in resultat.Lines)
                {
                    SubPacking subpacking = SubPackingFactory.New(overPacking, dtr.Get("XPP2"), PackagingFactory.New(dtr.Get("XPCKLIN")));

                    // The indexer is used instead of Add, so a code that appears twice keeps the
                    // later line without throwing.
                    returnSubpackings[subpacking.Code] = subpacking;
                }
            }
            return returnSubpackings;
        }

        /// <summary>
        /// Get liste of overpackings from contexts
        /// </summary>
        /// <param name="preparationTransaction"></param>
        /// <param name="preparationSheetLine"></param>
        /// <returns></returns>
        public virtual List<OverPacking> GetOverPackingsListFromContext(PreparationTransaction preparationTransaction, PreparationSheetLine preparationSheetLine)
        {
            List<OverPacking> returnOverpackings = new List<OverPacking>();

            /////////////////////////////////////////////////////////////////
            ///Web service call
            ///
            SubProgSimpleParams subProgParams;

            subProgParams = new SubProgSimpleParams();
            // The query context comes from the transaction and from the preparation sheet line's
            // BonPreparation. That BonPreparation and its Client must both be non-null.
            subProgParams.Set("XTRANSAC", preparationTransaction.Code);
            subProgParams.Set("XPREPA", preparationSheetLine.BonPreparation.CodePreparateur);
            subProgParams.Set("XPRHNUM", preparationSheetLine.BonPreparation.NumeroBonPreparation);
            subProgParams.Set("XSDHNUM", preparationSheetLine.BonPreparation.BonLivraison);
            subProgParams.Set("XBPC", preparationSheetLine.BonPreparation.Client.Code);
            subProgParams.Set("XSOHNUM", preparationSheetLine.Commande);
            subProgParams.Set("XFOR", preparationSheetLine.BonPreparation.FormuleEvaluee);

            WebService ws = new WebService("XSSCCSCRIT", subProgParams);
            VerticalApp.WebServiceServerManager.Execute(ws);

            /////////////////////////////////////////////////////////////////
            ///Process web service return
            ///

            X3Table retour = ws.GetTable();
            if (retour.Size > 0)
            {
                foreach (X3TableLine Ligne in retour.Lines)
                {
                    // Lines are grouped by XPP1. The first line for a code creates the overpacking
                    // with that line's XPACK packaging, and later lines add to it. Example: lines
                    // (A, s1), (A, s2), (B, s3) give A holding s1 and s2, then B holding s3, in
                    // order of first appearance.
                    OverPacking overPacking = returnOverpackings.FirstOrDefault<OverPacking>(C => C.Code.Equals(Ligne.Get("XPP1")));
                    if (overPacking == null)
                    {
                        overPacking = OverPackingFactory.New(Ligne.Get("XPP1"), false, PackagingFactory.New(Ligne.Get("XPACK")));
                        returnOverpackings.Add(overPacking);
                    }

                    SubPacking subpacking = SubPackingFactory.New(overPacking, Ligne.Get("XPP2"), PackagingFactory.New(Ligne.Get("XPACKLIN")));
                    // Subpackings are stored by code through the indexer, so a repeated XPP2
                    // within one overpacking keeps the later line.
                    overPacking.Elements[subpacking.Code] = subpacking;
                }
            }

            return returnOverpackings;
        }

        /// <summary>
        /// Delete all element in list
        /// </summary>
        /// <param name="overpacking"></param>
        public virtual void DeleteAllSubpackings(OverPacking overpacking)
        {
            // ToList takes a snapshot first, because DeleteSubpackingLine removes entries from
            // Elements. Removing entries while enumerating the live dictionary would throw
            // InvalidOperationException.
            foreach (var element in overpacking.Elements.Values.ToList<SubPacking>())
            {
                DeleteSubpackingLine(overpacking, element.Code);
            }
        }

        /// <summary>
        /// Existence de palettisation en cours
        /// </summary>
        /// <returns></returns>
        public virtual bool ExistePalettisationEnCours()
        {
            //////////////////////// Lecture de valeurs
            SubProgSimpleParams subProgParams;

            subProgParams = new SubProgSimpleParams();
            // An empty XSCAN with XFLG 1 asks about no particular overpacking. Any returned line
            // makes the result true.
            subProgParams.Set("XSCAN", ""); // Ssc code
            subProgParams.Table = new X3Table(30, "E2");
            X3TableLine ligne = new X3TableLine();
            ligne.Add("XFLG", 1);
            subProgParams.Table.Add(ligne);

            WebService ws = new WebService("XSSCCS", subProgParams);
            VerticalApp.WebServiceServerManager.Execute(ws);

            if (ws.GetTable().Size > 0)
            {
                return true;
            }
            return false;
        }
    }
}
