using System;

namespace com.jallarel.dotnet.stocksrf.models
{
    /// <summary>
    /// Expected receipt line. Its identity and origin are fixed at construction; the item and flags
    /// remain settable.
    /// </summary>
    public class ReceptionExpectedLine
    {
        public ReceptionExpected ReceptionExpected { get; }
        public Int32 Line { get; }
        public ReceptionExpectedOriginType OriginType { get; }
        public string OriginCode { get; }
        public Int32 OriginLine { get; }
        public Int32 OriginSequence { get; }
        public Item Item { get; set; }

        /// <summary>
        /// sous forme d'un flag en bool - utilisé côté BL
        /// </summary>
        public bool IsProcessed { get; set; }

        /// <summary>
        /// sous forme d'un label - utilisé côté WMS seulement pour affichage et ne peut jamais provenir du côté X3 du coup.
        /// Cela correspond à la lettre 'T' ou pas dans un affichage 'nombre dispo/'
        /// </summary>
        public string IsProcessedLabel
        {
            // "T" when processed, otherwise empty.
            get { return IsProcessed ? "T" : string.Empty; }
        }

        /// <summary>
        /// Flag pour savoir si l'on a un fournisseur GS1
        /// </summary>
        public bool IsSupplierGS1 { get; set; }

        public ReceptionExpectedLine(ReceptionExpected receptionExpected, Int32 line, ReceptionExpectedOriginType originType, string originCode, Int32 originLine, Int32 originSequence, Item item)
        {
            ReceptionExpected = receptionExpected;
            Line = line;
            OriginType = originType;
            OriginCode = originCode;
            OriginLine = originLine;
            OriginSequence = originSequence;
            Item = item;
            // Every new line starts flagged as coming from a GS1 supplier and must be cleared
            // explicitly when that is not the case.
            this.IsSupplierGS1 = true;
        }
    }
}
