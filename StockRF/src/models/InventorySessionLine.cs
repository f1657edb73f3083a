/*
 * Represents one stock line counted in an inventory session: it wraps a StockLine, the unit and
 * quantity entered for the count, and a status saying whether the line is unchanged, modified or
 * new. The counted quantity starts at InventorySessionService.UnchangedQuantity, which acts as a
 * marker for "nothing entered": InventoryQuantityText shows it as an empty string and turns an
 * empty string back into it. Static pairs of column names link each formula column to a property
 * path that starts from this class, such as StockLine.CodeArticle or InventoryUnit.Code. Two
 * static helpers convert the status to and from an integer through a fixed dictionary.
 */
using com.jallarel.dotnet.stocksrf.services;
using StockRF.models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.jallarel.dotnet.stocksrf.models
{
    public class InventorySessionLine
    {
        /// <summary>
        /// Each FormulaColumn name is paired with the VariableColumn that follows it, and the
        /// variable side is a property path starting from this class, for example
        /// StockLine.NumeroLot for [F]LOT.
        /// </summary>
        public static string ItmrefFormulaColumn = "[F]ITMREF";
        public static string ItmrefVariableColumn = "StockLine.CodeArticle";
        public static string ItmdesFormulaColumn = "[F]ITMDES";
        public static string ItmdesVariableColumn = "StockLine.DesignationArticle";
        public static string LotFormulaColumn = "[F]LOT";
        public static string LotVariableColumn = "StockLine.NumeroLot";
        public static string SloFormulaColumn = "[F]SLO";
        public static string SloVariableColumn = "StockLine.SousLot";
        public static string LocFormulaColumn = "[F]LOC";
        public static string LocVariableColumn = "StockLine.CodeEmplacement";
        public static string StofcyFormulaColumn = "[F]STOFCY";
        public static string StofcyVariableColumn = "StockLine.CodeSite";
        public static string StatusFormulaColumn = "[F]STA";
        public static string StatusVariableColumn = "StockLine.Statut";

        public static string StocouFormulaColumn = "[F]STOCOU";
        public static string StocouVariableColumn = "StockLine.Code";
        public static string SernumFormulaColumn = "[F]SERNUM";
        public static string SernumVariableColumn = "StockLine.NumeroSerie";
        public static string PalnumFormulaColumn = "[F]PALNUM";
        public static string PalnumVariableColumn = "StockLine.CodePalette";
        public static string CtrnumFormulaColumn = "[F]CTRNUM";
        public static string CtrnumVariableColumn = "StockLine.Identifiant2";
        public static string RefsrfFormulaColumn = "[F]REFSRF";
        public static string RefsrfVariableColumn = "StockLine.ReferenceSRF";
        public static string StuFormulaColumn = "[F]STU";
        public static string StuVariableColumn = "StockLine.CodeUniteStock";
        /// <summary>
        /// The quantity and coefficient columns point at the String-suffixed properties of
        /// StockLine, so they are read as text.
        /// </summary>
        public static string QtypcuFormulaColumn = "[F]QTYPCU";
        public static string QtypcuVariableColumn = "StockLine.QuantiteUCString";
        public static string QtystuFormulaColumn = "[F]QTYSTU";
        public static string QtystuVariableColumn = "StockLine.QuantiteUSString";
        public static string PcustucoeFormulaColumn = "[F]PCUSTUCOE";
        public static string PcustucoeVariableColumn = "StockLine.CoeffConditionnementStockString";
        /// <summary>
        /// [F]PCU maps to the unit chosen for the count rather than to a StockLine field, so
        /// changing InventoryUnit changes this column.
        /// </summary>
        public static string PcuFormulaColumn = "[F]PCU";
        public static string PcuVariableColumn = "InventoryUnit.Code";
        /// <summary>
        /// QTE_PREV reads InventoryQuantityText, so it is blank while no quantity has been entered.
        /// </summary>
        public static string QtePrevFormulaColumn = "QTE_PREV";
        public static string QtePrevVariableColumn = "InventoryQuantityText";





        /// <summary>
        /// Keys equal the enum's own underlying values 0, 1 and 2, so the conversion is the
        /// identity for those three numbers, and any other number is handled by the helpers below.
        /// </summary>
        public static Dictionary<int, ListInventoryStatus> ListInventoryStatusCorrespondence = new Dictionary<int, ListInventoryStatus>()
        {
            {(int) ListInventoryStatus.Unchanged, ListInventoryStatus.Unchanged},
            {(int) ListInventoryStatus.Modified, ListInventoryStatus.Modified},
            {(int) ListInventoryStatus.New, ListInventoryStatus.New}
        };


        public enum ListInventoryStatus
        {
            Unchanged = 0,
            Modified = 1,
            New = 2,
        }

        protected ElementTransactionRF _ElementTransactionRF;
        protected StockLine _StockLine;
        protected ListInventoryStatus _InventoryStatus;
        protected Unit _InventoryUnit;
        protected decimal _InventoryQuantity;
        /// <summary>
        /// In the shown code IsError and ErrorMessage are only set by the constructor, to false and
        /// an empty string.
        /// </summary>
        public bool IsError { get; protected set; }
        public string ErrorMessage { get; protected set; }



        public ElementTransactionRF ElementTransactionRF
        {
            get { return _ElementTransactionRF; }
            set
            {
                _ElementTransactionRF = value;
            }
        }

        public StockLine StockLine
        {
            get { return _StockLine; }
            set
            {
                _StockLine = value;
            }
        }



        public Unit InventoryUnit
        {
            get { return _InventoryUnit; }
            set
            {
                _InventoryUnit = value;
            }
        }

        public decimal InventoryQuantity
        {
            get { return _InventoryQuantity; }
            set
            {
                _InventoryQuantity = value;
            }
        }

        /// <summary>
        /// The getter returns the empty string when the quantity equals the UnchangedQuantity
        /// marker and otherwise returns decimal.ToString in the current culture. The setter goes
        /// through VerifyAndSetInventoryQuantity, so writing empty text back keeps the marker.
        /// </summary>
        public string InventoryQuantityText
        {
            get
            {
                if (!_InventoryQuantity.Equals(InventorySessionService.UnchangedQuantity))
                    return _InventoryQuantity.ToString();
                else
                    return string.Empty;
            }
            set
            {
                VerifyAndSetInventoryQuantity(value);
            }
        }

        /// <summary>
        /// Empty text resets the quantity to the marker, and text that decimal.TryParse accepts,
        /// such as "12", sets it to 12. Anything else, including null or "abc", leaves the previous
        /// quantity untouched and raises no error.
        /// </summary>
        protected void VerifyAndSetInventoryQuantity(string value)
        {
            if (value == string.Empty)
            {
                _InventoryQuantity = InventorySessionService.UnchangedQuantity;

                return;
            }
            if (decimal.TryParse(value, out decimal quantity))
            {
                _InventoryQuantity = quantity;
               
            }
        }


        public virtual ListInventoryStatus InventoryStatus
        {
            get { return _InventoryStatus; }
            set
            {
                _InventoryStatus = value;
            }
        }
        


        /// <summary>
        /// The status comes from the caller. The quantity starts at the marker so the count shows
        /// as empty, and the unit defaults to the stock line's UniteConditionnement, or null when
        /// no stock line is given.
        /// </summary>
        public InventorySessionLine(StockLine stockLine,  ListInventoryStatus inventoryStatus)
        {
            IsError = false;
            ErrorMessage = string.Empty;
            _InventoryStatus = inventoryStatus;
            _StockLine = stockLine;
            _InventoryQuantity = InventorySessionService.UnchangedQuantity;
            _InventoryUnit = stockLine!=null ? stockLine.UniteConditionnement : null;
           
            
        }

        /// <summary>
        /// Looks the integer up in the correspondence table, and an unknown value such as 7 falls
        /// back to Unchanged.
        /// </summary>
        public static ListInventoryStatus GetListOriginScanFromInt(int inventoryStatus)
        {
            if (ListInventoryStatusCorrespondence.TryGetValue(inventoryStatus, out ListInventoryStatus listOriginScan))
                return listOriginScan;

            return ListInventoryStatus.Unchanged;
        }
        /// <summary>
        /// Reverse lookup that scans the table for the matching value. For a value not in the
        /// table, FirstOrDefault yields the default pair, whose key is 0, the same number as
        /// Unchanged.
        /// </summary>
        public static int GetIntFromListOriginScan(ListInventoryStatus inventoryStatus)
        {
            return ListInventoryStatusCorrespondence.FirstOrDefault(x => x.Value.Equals(inventoryStatus)).Key;
        }
    }
}
