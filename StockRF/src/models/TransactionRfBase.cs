/*
 * Defines the shared state of an RF transaction: its code and labels, the enumerations for
 * operation, scan origin, validation and printing modes, and the table layout it displays. The
 * constructor stores every argument and then calls SetTableParameters. That method copies the
 * first two header fields and labels into the TextValue and Label properties and builds
 * ColumnConfig through GetColumnConfig from the width and label lists. The static converters turn
 * integer codes into the enumerations. Most of them shift a 1-based code onto a 0-based enum, and
 * each falls back to a default for unknown codes; two helpers convert back to integers.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using StockRF.models;
using com.jallarel.dotnet.stocksrf.translations;

namespace com.jallarel.dotnet.stocksrf.models
{
    public abstract class TransactionRfBase
    {
        #region Enums
        /// <summary>
        /// Enum values start at 0 while GetTypesOperationFromInt receives codes starting at 1, so
        /// code 1 becomes MiseADisposition (0) and code 10 NonSignificative (9).
        /// </summary>
        public enum TypesOperation
        {
            MiseADisposition = 0,
            ReapprovisionnementInterne = 1,
            EmplacementsReapprovisionnables = 2,
            Pesee = 3,
            EchantillonQualite = 4,
            Ramassage = 5,
            Rangement = 6,
            CalculSpecifique = 7,
            SaisieEcranManuelle = 8,
            NonSignificative = 9
        }
        public enum Contexts
        {
            PreparationClassic = 0,
            PreparationCancellization = 1,
        }
        public enum OriginesScan
        {
            SSCC = 0,
            Location = 1,
            Specific = 2,
            SsccPack = 3
        }
        public enum MouvementValidationTypes
        {
            Button = 0,
            Scan = 1
        }
        /// <summary>
        /// These values equal the integers GetParamImpressionSSCCFromInt accepts: 1 gives Debut, 3
        /// gives DebutEtFin, and any other integer gives Aucune.
        /// </summary>
        public enum ParamImpressionSSCC
        {
            Aucune = 0,
            Debut = 1,
            Fin = 2,
            DebutEtFin = 3
        }
        public enum ModesSurConditionnement
        {
            SurConditionnement = 0,
            Annulation = 1,
        }
        public enum ModesNvSSCCDeconditionnement
        {
            MemeSiContenantEgalUS = 0,
            SiContenantDifferentUS = 1,
            // Names used by LocationChangeTransactionFactory for XTFDCDMOD 2 / other, as GetModesNvSSCCDeconditionnementFromInt maps them.
            SSCCTrancheParDefaut = SiContenantDifferentUS,
            Aucun = MemeSiContenantEgalUS,
        }

        public enum ModesDeSaisie
        {
            TransfertSimple = 0,
            TransfertMasse = 1,
            TransfertFusionPalette = 2,
        }
        /// <summary>
        /// Parameters makes SetTableParameters skip the first two width and label entries; every
        /// other table type uses all entries.
        /// </summary>
        public enum TableTypes
        {
            Parameters = 0,
            List = 1,
            ListDetails = 2,
            Stock = 3,
        }
        #endregion

        #region Constructeurs
        /// <summary>
        /// option must not be null because its Role is read straight away. All properties are
        /// assigned before SetTableParameters runs, since that method reads HeaderFields, Libelles,
        /// LargeursColonne and TableType.
        /// </summary>
        public TransactionRfBase(string code, string libelle, OptionRF option, TypesOperation typeOperation, OriginesScan origineScan, bool norme128, List<string> libelles, List<int> largeursColonne, MouvementValidationTypes validationMouvement, ParamImpressionSSCC impressionSSCC, List<string> headerFields, List<ElementTransactionRF> linesTransaction, TableTypes tableType)
        {
            Code = code;
            Libelle = libelle;
            Option = option;

            // Role is read from option once here, and Fonction and Option hold the same reference.
            Role = option.Role;
            Fonction = option;
            TypeOperation = typeOperation;
            OrigineScan = origineScan;
            Norme128 = norme128;
            Libelles = libelles;
            LargeursColonne = largeursColonne;
            ValidationMouvement = validationMouvement;
            ImpressionSSCC = impressionSSCC;
            HeaderFields = headerFields;
            LinesTransaction = linesTransaction;
            TableType = tableType;
            // The edition number starts at 1; its public setter lets callers change it afterwards.
            DefaultEditionNumber = 1;

            SetTableParameters();
        }
        #endregion

        #region Methodes
        /// <summary>
        /// Takes display text from the first two entries of HeaderFields and Libelles, then
        /// rebuilds ColumnConfig. A list that is null or has fewer than two entries leaves its pair
        /// of properties unchanged, and a null or empty entry becomes string.Empty.
        /// </summary>
        public void SetTableParameters()
        {
            if (HeaderFields != null)
            {
                if (HeaderFields.Count >= 2)
                {
                    TextValue1 = !string.IsNullOrEmpty(HeaderFields[0]) ? HeaderFields[0] : string.Empty;
                    TextValue2 = !string.IsNullOrEmpty(HeaderFields[1]) ? HeaderFields[1] : string.Empty;
                }
            }
            if (Libelles != null)
            {
                if (Libelles.Count >= 2)
                {
                    Label1 = !string.IsNullOrEmpty(Libelles[0]) ? Libelles[0] : string.Empty;
                    Label2 = !string.IsNullOrEmpty(Libelles[1]) ? Libelles[1] : string.Empty;
                }
            }

            int ignoredtableColumnsNb = 0;
            // DocumentCode et LineNumber ne sont pas considérées comme des colonnes
            if (TableType == TableTypes.Parameters)
                ignoredtableColumnsNb = 2;
            else
                ignoredtableColumnsNb = 0;

            // Each call replaces ColumnConfig entirely rather than merging with the previous one.
            this.ColumnConfig = GetColumnConfig(ignoredtableColumnsNb);
        }

        // ignoredtableColumnsNb correspond au nombre de cellule à ignorer car spécifique à la table (ex : Documement et LineNumber pour une retour de lancement de prépa)
        public ColumnConfig GetColumnConfig(int NombreColonnesIgnorees)
        {
            bool isAtLeastOneColumnToDisplay = false; // Flag permettant de savoir si au moins une colonne doit être affichée

            List<Column> listTableColumns = new List<Column>();

            // i is the display position from 1 and cptTableColumn is the list index behind it.
            // Example with widths [0, 0, 150, 0, 45] and 2 ignored: i runs 1 to 3. i=1 reads index
            // 2 and makes Colonne1, i=2 reads index 3 (width 0, skipped), i=3 reads index 4 and
            // makes Colonne3. LargeursColonne must be non-null, and Libelles needs an entry at
            // each index with a positive width.
            for (int i = 1; i <= LargeursColonne.Count - NombreColonnesIgnorees; i++)
            {
                int cptTableColumn = i + NombreColonnesIgnorees - 1;

                // Stops at position 20, so at most 19 columns are produced whatever the list
                // length.
                if (i >= 20)
                    break;

                if (LargeursColonne[cptTableColumn] > 0)
                {
                    isAtLeastOneColumnToDisplay = true;

                    Column dataGridTextColumn = new Column();

                    // The property name uses the display position i, not the list index, so a
                    // zero-width column leaves a gap in the numbering (no Colonne2 in the example
                    // above).
                    string colonneAccess = "Colonne" + i;

                    dataGridTextColumn.PropertyName = colonneAccess;
                    dataGridTextColumn.Title = Libelles[i + NombreColonnesIgnorees - 1];
                    // Integer division: 150 gives 15 and 45 gives 4. Any width from 1 to 9 gives
                    // 0, which the next check raises to 1 so the column still appears.
                    dataGridTextColumn.Width = LargeursColonne[i + NombreColonnesIgnorees - 1] / 10;
                    if (dataGridTextColumn.Width == 0)
                    {
                        dataGridTextColumn.Width = 1;
                    }
                    // Star marks the width as a proportional share of the available space rather
                    // than a fixed size.
                    dataGridTextColumn.GridUnitType = GridUnitType.Star;
                    listTableColumns.Add(dataGridTextColumn);
                }
            }

            // When no width is positive, the result holds an empty Columns list.
            return new ColumnConfig { Columns = listTableColumns };
        }


        #endregion

        #region Proprietes
        public string Code { get; protected set; }
        public string Libelle { get; protected set; }
        public OptionRF Option { get; protected set; }
        public RoleRF Role { get; protected set; }
        public OptionRF Fonction { get; protected set; }
        public TypesOperation TypeOperation { get; protected set; }
        public OriginesScan OrigineScan { get; protected set; }
        public bool Norme128 { get; protected set; }
        public List<string> Libelles { get; protected set; }
        public List<int> LargeursColonne { get; protected set; }
        public MouvementValidationTypes ValidationMouvement { get; protected set; }
        public int DefaultEditionNumber { get; set; }

        /// <summary>
        /// True only when ValidationMouvement is Scan; Button gives false.
        /// </summary>
        public bool IsValidatableByScan
        {
            get
            {
                return ValidationMouvement.Equals(MouvementValidationTypes.Scan);
            }
        }

        public ParamImpressionSSCC ImpressionSSCC { get; protected set; }
        public virtual string Label1 { get; protected set; }
        public virtual string Label2 { get; protected set; }
        public virtual string TextValue1 { get; protected set; }
        public virtual string TextValue2 { get; protected set; }
        public virtual ColumnConfig ColumnConfig { get; protected set; }
        public virtual List<string> HeaderFields { get; protected set; }
        public virtual List<ElementTransactionRF> LinesTransaction { get; set; }
        public string MessageRetour { get; set; }
        public TableTypes TableType { get; protected set; }

        #endregion

        /// <summary>
        /// Returns display text for SSCC, Location and Specific; SsccPack and any other value give
        /// string.Empty.
        /// </summary>
        public static string OriginScanDesignation(OriginesScan scan)
        {
            string reply = string.Empty;

            switch (scan)
            {
                case OriginesScan.SSCC:
                    reply = Common.SSCC;
                    break;
                case OriginesScan.Location:
                    reply = Common.LocationLong;
                    break;
                case OriginesScan.Specific:
                    reply = Common.Specific;
                    break;
            }

            return reply;
        }

        /// <summary>
        /// Codes 1 to 4 map to the four origins in order. Zero, negative or larger codes fall back
        /// to SSCC, the same as code 1.
        /// </summary>
        public static OriginesScan GetOriginFromInt(int originIndex)
        {
            switch (originIndex) {
             case 1: return OriginesScan.SSCC;
             case 2: return OriginesScan.Location;
             case 3: return OriginesScan.Specific;
             case 4: return OriginesScan.SsccPack;
             default: return OriginesScan.SSCC;
            } 
        }

        /// <summary>
        /// Code 1 means Button and 2 means Scan; any other code gives Button.
        /// </summary>
        public static MouvementValidationTypes GetMouvementValidationTypeFromInt(int mouvementValidationTypeIndex)
        {
            switch (mouvementValidationTypeIndex) {
                case 1: return MouvementValidationTypes.Button;
                case 2: return MouvementValidationTypes.Scan;
                default: return MouvementValidationTypes.Button;
            }
        }

        public static ParamImpressionSSCC GetParamImpressionSSCCFromInt(int param)
        {
            switch (param) { 
                case 1: return ParamImpressionSSCC.Debut;
                case 2: return ParamImpressionSSCC.Fin;
                case 3: return ParamImpressionSSCC.DebutEtFin;
                default: return ParamImpressionSSCC.Aucune;
            }
        }

        /// <summary>
        /// Same mapping as GetModeOverPackingFromInt: 2 gives Annulation and every other code gives
        /// SurConditionnement.
        /// </summary>
        public static ModesSurConditionnement GetModesSurConditionnementFromInt(int mode)
        {
            switch (mode) { 
                case 1: return ModesSurConditionnement.SurConditionnement;
                case 2: return ModesSurConditionnement.Annulation;
                default: return ModesSurConditionnement.SurConditionnement ;
            }
        }

        public static ModesDeSaisie GetModesDeSaisieFromInt(int mode)
        {
            switch (mode) { 
                case 1: return ModesDeSaisie.TransfertSimple;
                case 2: return ModesDeSaisie.TransfertMasse;
                case 3: return ModesDeSaisie.TransfertFusionPalette;
                default: return ModesDeSaisie.TransfertSimple;
            }
        }

        /// <summary>
        /// Any code other than 2, including 0 and negatives, gives MemeSiContenantEgalUS.
        /// </summary>
        public static ModesNvSSCCDeconditionnement GetModesNvSSCCDeconditionnementFromInt(int mode)
        {
            switch (mode) { 
                case 1: return ModesNvSSCCDeconditionnement.MemeSiContenantEgalUS;
                case 2: return ModesNvSSCCDeconditionnement.SiContenantDifferentUS;
                default: return ModesNvSSCCDeconditionnement.MemeSiContenantEgalUS ;
            }
        }

        /// <summary>
        /// Codes 1 to 9 map to enum values 0 to 8. Code 10 and every unknown code give
        /// NonSignificative.
        /// </summary>
        public static TypesOperation GetTypesOperationFromInt(int type)
        {
            switch (type) { 
                case 1: return TypesOperation.MiseADisposition;
                case 2: return TypesOperation.ReapprovisionnementInterne;
                case 3: return TypesOperation.EmplacementsReapprovisionnables;
                case 4: return TypesOperation.Pesee;
                case 5: return TypesOperation.EchantillonQualite;
                case 6: return TypesOperation.Ramassage;
                case 7: return TypesOperation.Rangement;
                case 8: return TypesOperation.CalculSpecifique;
                case 9: return TypesOperation.SaisieEcranManuelle;
                case 10: return TypesOperation.NonSignificative;
                default: return TypesOperation.NonSignificative;
            }
        }

        // Les valeurs du menu local vont de 0 à 1
        public static Contexts GetTransactionContextFromInt(int context)
        {
            // Unlike the other converters this one is 0-based. Unknown values such as 2 or -1 give
            // PreparationCancellization, whereas GetIntFromTransactionContext sends unknown
            // contexts to 0.
            switch (context)
            {
                case 0: return Contexts.PreparationClassic;
                case 1: return Contexts.PreparationCancellization;
                default: return Contexts.PreparationCancellization;
            }
        }

        public static int GetIntFromTransactionContext(Contexts context)
        {
            switch (context)
            {
                case Contexts.PreparationClassic: return 0;
                case Contexts.PreparationCancellization: return 1;
                default: return 0;
            }
        }

        public static ModesSurConditionnement GetModeOverPackingFromInt(int mode)
        {
            switch (mode)
            {
                case 1: return ModesSurConditionnement.SurConditionnement;
                case 2: return ModesSurConditionnement.Annulation;
                default: return ModesSurConditionnement.SurConditionnement;
            }
        }

        /// <summary>
        /// Inverse of GetModeOverPackingFromInt: SurConditionnement gives 1 and Annulation gives 2,
        /// so a round trip keeps the mode.
        /// </summary>
        public static int GetIntFromModeOverPacking(ModesSurConditionnement mode) 
        {
            switch (mode)
            {
                case ModesSurConditionnement.SurConditionnement: return 1;
                case ModesSurConditionnement.Annulation: return 2;
                default: return 1;
            }
        }
    }
}
