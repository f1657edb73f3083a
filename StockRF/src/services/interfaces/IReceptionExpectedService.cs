/*
 * Declares expected-reception handling with separate transactions for parameters, the reception
 * list and stock lines, while the current reception, the location list and the location are held
 * as settable state. Stock lines can be loaded from a reception line, from a reception and one
 * scan, or from a reception, a line and several scans. ProcessReceptionExpectedStockLines returns
 * one stock line from a sequence, and SaveReceptionExpectedStockLine stores one. LastMessage and
 * two message getters expose text about the parameters and list transactions.
 */
using com.jallarel.dotnet.stocksrf.models;
using System.Collections.Generic;

namespace com.jallarel.dotnet.stocksrf.services.interfaces
{
    public interface IReceptionExpectedService
    {
        ReceptionExpected ReceptionExpected { get; set; }
        ReceptionExpectedTransaction ReceptionExpectedParametersTransaction { get; set; }
        ReceptionExpectedTransaction ReceptionExpectedListTransaction { get; set; }
        ReceptionExpectedTransaction ReceptionExpectedStocksTransaction { get; set; }
        List<Location> LocationsList { get; set; }
        Location Location { get; set; }

        void LoadReceptionExpectedTransaction(string receptionExpectedCode);
        void LoadReceptionExpectedListTransaction(bool isListFilteredByCurrentUser, bool isOneOrAll);
        void LoadReceptionExpectedStockLinesTransaction(ReceptionExpectedLine receptionExpectedLine);
        void LoadReceptionExpectedStockLinesTransaction(ReceptionExpected receptionExpected, string scan);
        void LoadReceptionExpectedStockLinesTransaction(ReceptionExpected receptionExpected,
            ReceptionExpectedLine receptionExpectedLine, IEnumerable<string> scans);
        ReceptionExpectedStockLine ProcessReceptionExpectedStockLines(IEnumerable<ReceptionExpectedStockLine> receptionExpectedStockLines);
        /// <summary>
        /// isNewStockLine defaults to false, so callers that omit it pass false.
        /// </summary>
        void SaveReceptionExpectedStockLine(ReceptionExpectedStockLine receptionExpectedStockLine,
            bool isNewStockLine = false);
        string GetTransactionParametersMessage();
        void SetReceptionExpectedReceivingLocation(ReceptionExpected receptionExpected, Location location);
        string GetTransactionListMessage();
        void SetDefaultLocation();
        void ConcludeReceptionExpected(ReceptionExpected receptionExpected);
        /// <summary>
        /// Returns GS1 stock data for one reception line, read from a scan string.
        /// </summary>
        GS1StockData GetGS1Informations(ReceptionExpectedLine receptionExpectedLine, string scan);
        /// <summary>
        /// Read-only flags on the stock lines, declared after the methods.
        /// </summary>
        bool IsMultipleStockLines { get; }
        bool IsUniqueStockLine { get; }
        string LastMessage {get;set;}
    }
}
