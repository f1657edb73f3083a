/*
 * Declares truck loading. A transaction, the lines to load, preparation sheets, truck locations, a
 * selected location, a grouping criterion and a header are held as state. Loading from scans,
 * completion checks, locking and the loading action itself all take no arguments or only scans, so
 * they work on that state.
 */
using System.Collections.Generic;
using com.jallarel.dotnet.stocksrf.models;

namespace com.jallarel.dotnet.stocksrf.services.interfaces
{
    public interface ITruckLoadingService
    {
        TruckLoadingTransaction TruckLoadingTransaction { get; set; }
        List<StockLine> TruckLoadingLinesToLoad { get; set; }
        /// <summary>
        /// PreparationSheet is read-only, while PreparationSheetList can be set.
        /// </summary>
        PreparationSheet PreparationSheet { get; }
        List<PreparationSheet> PreparationSheetList { get; set; }
        List<Location> LocationList { get; set; }
        Location SelectedLocation { get; set; }
        string GroupingCriteria { get; set; }
        TruckLoadingHeader TruckLoadingHeader { get; set; }

        List<Location> GetListTruckLocations();
        bool IsPreparationSheetLoadable();
        void RefreshPreparationSheetInformation();
        void LoadTruckLoadingTransactionRf();
        void LoadTruckLoadingInformations(string scan);
        void SetTruckLoadingTransaction(string scan, string scan2);
        void CheckIfLoadingCompleted();
        /// <summary>
        /// The lock and unlock calls take no arguments and so act on the currently loaded truck
        /// loading.
        /// </summary>
        void LockTruckLoading();
        void UnLockTruckLoading();
        void RealiseChargementCamion();
        bool IsValidationByButton();
        /// <summary>
        /// Three checks report whether the loaded data spans several sheets, customers or tours.
        /// </summary>
        bool AreManyPreparationSheets();
        bool AreManyCustomers();
        bool AreManyTours();
        string GetTransactionMessage();
    }
}
