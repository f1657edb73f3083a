using com.jallarel.dotnet.stocksrf.models.interfaces;
using StockRF.models;
using System;
using System.Collections.Generic;
using static StockRF.models.OptionRF;

namespace com.jallarel.dotnet.stocksrf.models
{
    /// <summary>
    /// Settings of a palletization transaction, filled from the web service after construction.
    /// Every argument is passed unchanged to the base class.
    /// </summary>
    public class PalletizationTransaction : TransactionRfBase
    {
        #region Properties
        /// <summary>
        /// Le mode de conditionnement. ? 0 pour sélectionner l’état par défaut des SSCC. 1 pour sélectionner l’état « Produit ». 2 pour sélectionner l’état « Bloqué ».   
        /// </summary>
        public string EtatSsccConditionnement { get; set; }

        /// <summary>
        /// le mode palettisation qui détermine si les sous-emballages palettisés avec UC se feront en mode Listing ou en mode Codebarre pour la saisie du contenu des SSCC palettes
        /// </summary>
        public ModesSurConditionnement ModePalettisation { get; set; }

        /// <summary>
        /// la gestion des options de palettisation récupéré depuis le web service
        /// </summary>
        public string OptionPalettisation { get; set; }

        /// <summary>
        /// la génération automatique du colisage pour le SSCC sous emballage
        /// </summary>
        public bool GenerateColisage { get; set; }

        /// <summary>
        /// These properties are not initialised by the constructor: ColumnsFormula and Document
        /// stay null until they are assigned.
        /// </summary>
        public bool ControleContenuSSCC2 { get; set; }
        public bool ModeControleGlobal { get; set; }
        public List<string> ColumnsFormula { get; set; }
        public IDocumentX3 Document { get; set; }

        /// <summary>
        /// nombre de ligne récupéré depuis le webService pour la palettisation
        /// </summary>
        public int NumberOfLinesToPalletize { get; set; }

        /// <summary>
        /// nombre de ligne récupéré depuis le webService palettisé
        /// </summary>
        public int NumberOfLinesPalletized { get; set; }
        #endregion

        #region Constructeur
        public PalletizationTransaction(string code, string libelle, OptionRF option, TypesOperation typeOperation, OriginesScan origineScan, Boolean norme128,
                             List<string> libelles, List<int> largeursColonne, MouvementValidationTypes validationMouvement, ParamImpressionSSCC impressionSSCC,
                             List<string> headerFields, List<ElementTransactionRF> linesTransaction, TableTypes tableType)
            : base(code, libelle, option, typeOperation, origineScan, norme128, libelles, largeursColonne, validationMouvement, impressionSSCC, headerFields, linesTransaction, tableType)
        { }
        #endregion

        /// <summary>
        /// Column paths used to bind the sub-packing grid columns. They are mutable statics, so
        /// reassigning them changes the binding for every instance.
        /// </summary>
        public static string TableSubpackingCode = "SousConditionnement.Code";
        public static string TableSubpackingPackagingCode = "SousConditionnement.PackagingCode";
    }
}
