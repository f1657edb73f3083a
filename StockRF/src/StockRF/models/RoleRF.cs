/*
 * Represents a role with an integer code, a label, a type from Roles and the options attached to
 * it. Code, label and type are fixed at construction, while options build up in a dictionary keyed
 * by option code through AddOption. OptionRF instances point back to their role and send its code
 * to web services.
 */
using System;
using System.Collections.Generic;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf;
using com.jallarel.dotnet.stockrf.webservices;

namespace StockRF.models
{
    public class RoleRF
    {
        /// <summary>
        ///     Les différents types de rôles
        /// </summary>
        public enum Roles
        {
            Transfert = 0,
            ScanPreparation = 1,
            ListPreparation = 2,
            ScanInventory = 3,
            ListToMove = 4,
            StockConsultation = 5,
            Specific = 6,
            /// <summary>
            /// None lies between Specific and ListInventory, so the numeric order does not group
            /// related roles.
            /// </summary>
            None = 7,
            ListInventory = 8,
            Palletisation = 9,
            TruckLoading = 10,
            Intersite = 11,
            Specific2 = 12,
            Specific3 = 13,
            ReceptionByList = 14,
            ReceptionByScan = 15
        }

        protected int m_Code;
        protected string m_Libelle;
        protected Roles m_Type;

        public int Code
        {
            get
            {
                return m_Code;
            }
        }
        
        public string Libelle
        {
            get
            {
                return m_Libelle;
            }
        }

        public Roles Type
        {
            get
            {
                return m_Type;
            }
        }


        protected Dictionary<string, OptionRF> m_Options = new Dictionary<string, OptionRF>();
        /// <summary>
        /// Returns the live dictionary, so callers can add or remove entries directly and bypass
        /// the duplicate check in AddOption.
        /// </summary>
        public Dictionary<string, OptionRF> Options
        {
            get
            {
                return m_Options;
            }
        }

        public RoleRF(int pCode, string pLibelle, Roles pType)
        {
            m_Code = pCode;
            m_Libelle = pLibelle;
            m_Type = pType;
        }

        /// <summary>
        ///     Ajouter une option à la liste des otions de ce rôle
        /// </summary>
        /// <param name="pOption">L'option à ajouter, l'insertion n'est pas réalisée si une autre option existe avec le même code</param>
        public virtual void AddOption(OptionRF pOption)
        {
            // The first option added with a given code is kept, and later ones are dropped
            // silently; a null Code makes the dictionary lookup throw.
            if (!m_Options.ContainsKey(pOption.Code))
            {
                m_Options.Add(pOption.Code, pOption);
            }

        }
    }
}
