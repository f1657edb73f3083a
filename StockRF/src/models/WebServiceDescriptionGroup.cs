/*
 * Holds one group of web service fields, treated as plain fields or as a table depending on the
 * dimension string given to the constructor. Each field name is stored as both key and value.
 */
using System;
using System.Collections.Generic;

namespace com.jallarel.dotnet.stocksrf.models
{
    public class WebServiceDescriptionGroup
    {
        /// <summary>
        /// Type tableau ou non
        /// </summary>
        public enum GroupeTypes
        {
            Normal = 0,         // Champs normaux
            Table = 1           // Table
        }

        #region Constructeurs
        public WebServiceDescriptionGroup()
        {
            Fields = new Dictionary<string, string>();
        }


        public WebServiceDescriptionGroup( string groupCode,  string groupDimension) : this()
        {
            Code = groupCode;
            Type = SetType(groupDimension);
       }
        #endregion

        #region Methodes
        public void AddFields( string fieldName )
        {
            // A duplicate field name makes Dictionary.Add throw ArgumentException.
            Fields.Add( fieldName, fieldName);
        }

        protected virtual GroupeTypes SetType(string groupDimension)
        {
            // Only the exact string 1 gives Normal; any other dimension, such as 0 or 10, gives
            // Table, and a null dimension throws NullReferenceException.
            if (groupDimension.Equals("1"))
                return GroupeTypes.Normal;
            else
                return GroupeTypes.Table;
        }
        #endregion

        #region Proprietes
        public string Code { get; set; }
        public GroupeTypes Type { get; set; }
        public Dictionary<string, string> Fields { get; set; }
        #endregion
    }
}
