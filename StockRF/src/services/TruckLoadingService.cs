/*
 * Runs truck loading by calling named server sub-programs through
 * VerticalApp.WebServiceServerManager and keeping the results as shared state. A scan goes through
 * LoadTruckLoadingInformations, and BuildTruckLoadingInformationsFromResult turns the response
 * into PreparationSheetList and TruckLoadingHeader. The list setter keeps the first sheet as
 * PreparationSheet, which the refresh, completion and SSCC check calls read.
 * LoadTruckLoadingTransactionRf then builds the transaction and its lines from those sheets and
 * SelectedLocation, and RealiseChargementCamion sends one request per distinct pallet. Locking and
 * unlocking walk the sheet list, pairing a server-side call with an entry in
 * VerticalApp.LockService.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stockrf.webservices.exceptions;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.translations;
using User = com.jallarel.dotnet.stocksrf.models.User;

namespace com.jallarel.dotnet.stocksrf.services
{
    public class TruckLoadingService : ITruckLoadingService
    {
        #region Constants

        public static string TruckLoadingLocationsKey = "TruckLoadingLocationsKey";
        public static string TruckLoadingServiceKey = "TruckLoadingServiceKey";
        public static string TruckLoadingScanKey = "TruckLoadingScanKey";

        #endregion
        #region Variables

        /// <summary>
        /// Backing field for PreparationSheetList, written only through SetPreparationSheetList so
        /// the first-sheet copy stays in step with it.
        /// </summary>
        protected List<PreparationSheet> _PreparationSheetList;

        #endregion
        #region Properties

        public TruckLoadingTransaction TruckLoadingTransaction { get; set; }
        public virtual List<StockLine> TruckLoadingLinesToLoad { get; set; }
        public virtual List<TruckLoadingLine> TruckLoadingLines { get; set; }
        /// <summary>
        /// Read-only view of the first sheet of the last non-empty list assigned to
        /// PreparationSheetList. It stays null until such a list is set, and it is not cleared when
        /// an empty or null list follows.
        /// </summary>
        public virtual PreparationSheet PreparationSheet
        {
            get
            {
                return PreparationSheetBackup;
            }
        }
        protected virtual PreparationSheet PreparationSheetBackup { get; set; }
        public virtual List<PreparationSheet> PreparationSheetList
        {
            get => _PreparationSheetList;
            set => SetPreparationSheetList(value);
        }
        public virtual List<Location> LocationList { get; set; }
        public virtual Location SelectedLocation { get; set; }
        public virtual string GroupingCriteria { get; set; }
        public virtual TruckLoadingHeader TruckLoadingHeader { get; set; }

        #endregion

        /// <summary>
        /// Starts the lists empty so callers can enumerate them before any load. The empty sheet
        /// list leaves PreparationSheet null.
        /// </summary>
        public TruckLoadingService()
        {
            this.PreparationSheetList = new List<PreparationSheet>();
            this.TruckLoadingLinesToLoad = new List<StockLine>();
            this.TruckLoadingLines = new List<TruckLoadingLine>();
            this.LocationList = new List<Location>();
        }

        #region Methods

        /// <summary>
        /// Asks the server for the locations of the current user's site and turns the XLOC value of
        /// each returned row into a Location. A null table gives an empty list rather than null.
        /// </summary>
        public virtual List<Location> GetListTruckLocations()
        {
            SubProgSimpleParams _params = new SubProgSimpleParams();
            _params.Set("XUSER", User.Current.Code);
            _params.Set("XSITE", User.Current.Site.Code);
            
            WebService getInfoLocations = new WebService("XSLISTEMPC", _params);
            VerticalApp.WebServiceServerManager.Execute(getInfoLocations);

            List<Location> list = new List<Location>();
            X3Table listLocations = getInfoLocations.GetTable();

            if (listLocations != null)
            {
                foreach (var item in listLocations.Lines)
                {
                    Location l = LocationFactory.New(item.Get("XLOC"));
                    list.Add(l);
                }
            }
            return list;
        }

        /// <summary>
        /// True when the sheets together still have at least one line to prepare. An empty list
        /// sums to 0 and gives false.
        /// </summary>
        public virtual bool IsPreparationSheetLoadable()
        {
            return this.PreparationSheetList.Sum(item => item.TotalLignesAPreparer) > 0;
        }

        /// <summary>
        /// Reloads the sheets by scanning the first sheet's number again. Nothing happens when
        /// there is no sheet or its number is empty. SelectedLocation must be set, because the
        /// reload reads its code.
        /// </summary>
        public virtual void RefreshPreparationSheetInformation()
        {
            if (this.PreparationSheet != null && !string.IsNullOrEmpty(this.PreparationSheet.NumeroBonPreparation))
            {
                this.LoadTruckLoadingInformations(this.PreparationSheet.NumeroBonPreparation);
            } 
        }

        /// <summary>
        /// PreparationSheetList and SelectedLocation must be set first. TruckLoadingLines and
        /// TruckLoadingLinesToLoad both come from the new transaction, so they describe the same
        /// lines.
        /// </summary>
        public virtual void LoadTruckLoadingTransactionRf()
        {
            this.TruckLoadingTransaction = TruckLoadingTransactionFactory.GetTruckLoadingTransactionLinesToLoad(this.PreparationSheetList, this.SelectedLocation);
            this.TruckLoadingLines = this.TruckLoadingTransaction.Lines;
            this.TruckLoadingLinesToLoad = this.GetTransactionStockLines(this.TruckLoadingTransaction);
        }

        /// <summary>
        /// Sends the scanned value with the site, the selected location and the current navigation
        /// role and option. SelectedLocation must not be null. The response replaces the sheet list
        /// and the header through BuildTruckLoadingInformationsFromResult.
        /// </summary>
        public virtual void LoadTruckLoadingInformations(string scan)
        {
            SubProgSimpleParams _params = new SubProgSimpleParams();
            _params.Set("XSCAN", scan);
            _params.Set("XFCY", User.Current.Site.Code);
            _params.Set("XEMP", this.SelectedLocation.Code);
            _params.Set("XROLE", NavigationManager.CurrentRoleCode);
            _params.Set("XOPTION", NavigationManager.CurrentOptionCode);

            WebService getInfoTruckLoading = new WebService("XINFO_DOC", _params);
            VerticalApp.WebServiceServerManager.Execute(getInfoTruckLoading);

            this.BuildTruckLoadingInformationsFromResult(getInfoTruckLoading);
        }

        public virtual void SetTruckLoadingTransaction(string scan, string scan2)
        {
            this.TruckLoadingTransaction = TruckLoadingTransactionFactory.GetTruckLoadingTransaction(scan, scan2);
        }

        /// <summary>
        /// Each row of the result table becomes one PreparationSheet carrying its document type,
        /// customer, delivery address, carrier, line count and tour. A null table yields an empty
        /// list, which empties PreparationSheetList but, through the setter, leaves
        /// PreparationSheet on the previous first sheet.
        /// </summary>
        public virtual void BuildTruckLoadingInformationsFromResult(WebService getInfoTruckLoading)
        {
            List<PreparationSheet> list = new List<PreparationSheet>();
            PreparationSheet preparationSheet;
            PreparationSheet.DocumentTypes documentType;

            X3Table getInfoTruckLoadingLines = getInfoTruckLoading.GetTable();
            if (getInfoTruckLoadingLines != null)
            {
                foreach (var line in getInfoTruckLoadingLines.Lines)
                {
                    documentType = PreparationSheet.GetDocumentTypesFromInt(line.GetInt32("XVCRTYP"));
                    string voucherReference = line.Get("XVCRNUM");
                    DateTime shipmentDate = line.GetDate("XSHIDAT");

                    Customer customerPreparationSheet = CustomerFactory.New(line.Get("XBPCORD"), line.Get("XBPCNAM"));
                    Address addressPreparationSheet = AddressFactory.New(line.Get("XBPDPOSCOD"), line.Get("XBPDCTY"));
                    Carrier carrierPreparationSheet = CarrierFactory.New(line.Get("XBPTNUM"), line.Get("XBPTNAM"));

                    int nbTotalLines = line.GetInt32("XNBDET");
                    string transDepot = line.Get("XDRN");

                    preparationSheet = PreparationSheetFactory.New(voucherReference, shipmentDate, customerPreparationSheet, addressPreparationSheet, nbTotalLines, documentType, carrierPreparationSheet);
                    preparationSheet.Tour = transDepot;

                    list.Add(preparationSheet);
                }
            }
            
            // Assigned through the property so that SetPreparationSheetList also updates the
            // first-sheet copy.
            this.PreparationSheetList = list;
            this.GroupingCriteria = getInfoTruckLoading.GetField("XCRITGRP");

            // The header is rebuilt on every call from the scalar fields of the same response,
            // separately from the table rows.
            this.TruckLoadingHeader = TruckLoadingHeaderFactory.New();
            this.TruckLoadingHeader.DocumentCode = getInfoTruckLoading.GetField("XCODNUM");
            this.TruckLoadingHeader.ShipmentDateCode = getInfoTruckLoading.GetField("XCODDAT");
            this.TruckLoadingHeader.CustomerCode = getInfoTruckLoading.GetField("XCODBPC");
            this.TruckLoadingHeader.CustomerName = getInfoTruckLoading.GetField("XCODNAM");
            this.TruckLoadingHeader.PostalCode = getInfoTruckLoading.GetField("XCODPOSCOD");
            this.TruckLoadingHeader.CityCode = getInfoTruckLoading.GetField("XCODCTY");
            this.TruckLoadingHeader.CarrierCode = getInfoTruckLoading.GetField("XCODBPT");
            this.TruckLoadingHeader.TourCode = getInfoTruckLoading.GetField("XCODDRN");
        }

        /// <summary>
        /// Reports the end of loading for the first sheet at the selected location. With no sheet,
        /// the number is sent as null. The response is not read.
        /// </summary>
        public virtual void CheckIfLoadingCompleted()
        {
            SubProgSimpleParams _params = new SubProgSimpleParams();
            _params.Set("XVCRNUM", this.PreparationSheet?.NumeroBonPreparation);
            _params.Set("XFCY", User.Current.Site.Code);
            _params.Set("XEMP", this.SelectedLocation.Code);

            WebService finChargement = new WebService("XFINCHARG", _params);
            VerticalApp.WebServiceServerManager.Execute(finChargement);
        }

        /// <summary>
        /// Asks the server whether the SSCC may be loaded for the first sheet on the given site,
        /// and returns the XEXIST flag from the response.
        /// </summary>
        public virtual bool CheckStockLineAuthorised(Site site, string sscc)
        {
            SubProgSimpleParams _params = new SubProgSimpleParams();
            _params.Set("XVCRNUM", this.PreparationSheet?.NumeroBonPreparation);
            _params.Set("XFCY", site.Code);
            _params.Set("XSSCC", sscc);

            WebService checkStockLinesLoadable = new WebService("XCHKSTKLIN", _params);
            VerticalApp.WebServiceServerManager.Execute(checkStockLinesLoadable);

            bool isStockLineAuthorised = false;
            try
            {
                isStockLineAuthorised = checkStockLinesLoadable.GetBoolean("XEXIST");
            }
            catch (FormatException xFormatException)
            {
                // A value that does not parse as a boolean is rethrown as
                // FormatWebServiceException, which names the service and the field and keeps the
                // original exception inside.
                throw new FormatWebServiceException("XCHKSTKLIN", new string[] { "XEXIST" }, xFormatException);
            }

            return isStockLineAuthorised;
        }

        public virtual void LockTruckLoading()
        {
            this.ManageLock(true);
        }

        public virtual void UnLockTruckLoading()
        {
            this.ManageLock(false);
        }

        /// <summary>
        /// For each sheet, the server call runs before the local lock bookkeeping, in the same
        /// order for locking and unlocking. An empty sheet list sends nothing.
        /// </summary>
        public virtual void ManageLock(bool pLockType)
        {
            foreach (PreparationSheet preparationSheet in this.PreparationSheetList)
            {
                this.ManageWebServiceLock(preparationSheet, pLockType);
                this.ManageTruckLoadingLock(preparationSheet, pLockType);
            }
        }

        /// <summary>
        /// Also serves as the release callback registered by ManageTruckLoadingLock, which calls it
        /// with false.
        /// </summary>
        public virtual void ManageWebServiceLock(PreparationSheet preparationSheet, bool lockType)
        {
            SubProgSimpleParams _params = new SubProgSimpleParams();
            _params.Set("XVCRNUM", preparationSheet.NumeroBonPreparation);          
            _params.Set("XCODE", (lockType) ? "2" : "1");

            WebService lockGBF = new WebService("XLCKDOC", _params);
            VerticalApp.WebServiceServerManager.Execute(lockGBF);
        }

        /// <summary>
        /// Locking registers the sheet number with VerticalApp.LockService, together with a
        /// callback that sends the server unlock for that sheet. Unlocking removes the entry by the
        /// same number, so the sheet number is the key that ties the two calls together.
        /// </summary>
        protected virtual void ManageTruckLoadingLock(PreparationSheet preparationSheet, bool lockType)
        {
            if (lockType.Equals(true))
            {
                VerticalApp.LockService.LockElement(LockedElementFactory.New(preparationSheet.NumeroBonPreparation, () => { this.ManageWebServiceLock(preparationSheet, false); }));
            }
            else
            {
                VerticalApp.LockService.UnlockElement(preparationSheet.NumeroBonPreparation);
            }
        }

        /// <summary>
        /// For each pallet code in the transaction's stock lines, picks the first TruckLoadingLines
        /// entry with that code and skips codes already picked. Example: stock lines on pallets A,
        /// A, B and loading lines x(A), y(A), z(B) give [x, z]. The second A matches x and y, but
        /// both are skipped because A is already present. TruckLoadingTransaction must be set.
        /// </summary>
        protected virtual List<TruckLoadingLine> GetTruckLoadingLinesWithDistinctPalletToLoad()
        {
            List<TruckLoadingLine> linesToCharge = new List<TruckLoadingLine>();
            foreach (StockLine sl in this.GetTransactionStockLines(this.TruckLoadingTransaction))
            {
                foreach (TruckLoadingLine truckLoadingLine in this.TruckLoadingLines)
                {
                    if (sl.CodePalette.Equals(truckLoadingLine.StockLine.CodePalette) && !linesToCharge.Exists(t => t.StockLine.CodePalette.Equals(sl.CodePalette)))
                    {
                        linesToCharge.Add(truckLoadingLine);
                        break;
                    }
                }
            }

            return linesToCharge;
        }

        /// <summary>
        /// Sends one load request per distinct pallet and throws the localised message when there
        /// is no pallet or when a request fails. Requests stop at the first failure, and pallets
        /// sent before it are not undone here.
        /// </summary>
        public virtual void RealiseChargementCamion()
        {  
            List<TruckLoadingLine> linesToCharge = this.GetTruckLoadingLinesWithDistinctPalletToLoad();

            if (linesToCharge == null || linesToCharge.Count.Equals(0))
            {
                throw new Exception(Common.ResourceManager.GetString("IncorrectOrAlreadyLoadedPallet", Config.SelectedLanguage));
            }

            foreach (TruckLoadingLine truckLoadingLine in linesToCharge)
            {
                if (!this.PalletTruckLoading(truckLoadingLine))
                {
                    throw new Exception(Common.ResourceManager.GetString("IncorrectOrAlreadyLoadedPallet", Config.SelectedLanguage));
                }
            }
        }

        /// <summary>
        /// False when no transaction has been loaded yet.
        /// </summary>
        public virtual bool IsValidationByButton()
        {
            if (this.TruckLoadingTransaction != null)
            {
                return this.TruckLoadingTransaction.ValidationMouvement.Equals(TransactionRfBase.MouvementValidationTypes.Button);
            }
            return false;
        }

        public virtual bool AreManyPreparationSheets()
        {
            return this.PreparationSheetList.Count > 1;
        }

        /// <summary>
        /// Customers are compared with Distinct on the Client values, so the result depends on how
        /// Client defines equality. A single sheet gives false.
        /// </summary>
        public virtual bool AreManyCustomers()
        {
            if (this.AreManyPreparationSheets())
            {
                return 1 < this.PreparationSheetList.Select(preparation => preparation.Client).Distinct().Count();
            }
            return false;
        }

        /// <summary>
        /// Tours are the strings stored from each result row. For example, two sheets with tours T1
        /// and T2 give true, while two sheets with T1 give false.
        /// </summary>
        public virtual bool AreManyTours()
        {
            if (this.AreManyPreparationSheets())
            {
                return 1 < this.PreparationSheetList.Select(preparation => preparation.Tour).Distinct().Count();
            }
            return false;
        }

        /// <summary>
        /// Sends the pallet with the user, site and zone, the line's own sheet number and the
        /// selected location as destination. Only a return code of 0 counts as success.
        /// </summary>
        protected virtual bool PalletTruckLoading(TruckLoadingLine truckLoadingLine)
        {
            SubProgSimpleParams _params = new SubProgSimpleParams();
            _params.Set("XUSER", User.Current.Code);
            _params.Set("XSITE", User.Current.Site.Code);
            _params.Set("XZONE", User.Current.Site.Zone);
            _params.Set("XPALNUM", truckLoadingLine.StockLine.CodePalette);
            _params.Set("XVCRNUM", truckLoadingLine.PreparationSheetReference.NumeroBonPreparation);
            _params.Set("XEMPDEST", this.SelectedLocation.Code);

            WebService chgtCami = new WebService("XCHGCAMI", _params);
            VerticalApp.WebServiceServerManager.Execute(chgtCami);

            if (chgtCami.CodeRetour == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stores the list as given, even when it is null. The first-sheet copy moves only when the
        /// list has at least one element.
        /// </summary>
        protected virtual void SetPreparationSheetList(List<PreparationSheet> preparationSheetList)
        {
            this._PreparationSheetList = preparationSheetList;
            if (this._PreparationSheetList != null)
            {
                if (!this._PreparationSheetList.Count.Equals(0))
                {
                    this.PreparationSheetBackup = this._PreparationSheetList?.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Collects the stock line of each transaction line, keeping their order. A null
        /// transaction throws NullReferenceException when LinesTransaction is read.
        /// </summary>
        protected virtual List<StockLine> GetTransactionStockLines(TruckLoadingTransaction transaction)
        {
            var l = new List<StockLine>();

            foreach (ElementTransactionRF transactionLine in transaction.LinesTransaction)
            {
                l.Add(transactionLine.LigneStock);
            }

            return l;
        }

        /// <summary>
        /// TruckLoadingTransaction must be loaded first, because its MessageRetour is read
        /// directly.
        /// </summary>
        public virtual string GetTransactionMessage()
        {
            return this.TruckLoadingTransaction.MessageRetour;
        }

        #endregion

    }
}
