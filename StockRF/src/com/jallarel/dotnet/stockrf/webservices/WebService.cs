/*
 * Pairs one call's name and parameters with the result assigned after the call, and exposes typed
 * accessors over that result. Each typed getter reads the raw string through GetField, which
 * throws when the tag is missing, then converts it with ConvertWS, so a bad value surfaces as a
 * format error that names the field. Result is null until assigned, and every result accessor
 * dereferences it. ParamsToString serializes the parameters with whichever parser
 * WebServiceManager holds at that moment.
 */
using System;
using Prism.Services;
using System.Collections.Generic;

namespace com.jallarel.dotnet.stockrf.webservices {
    public class WebService {
		public string Name {
			get;
			set;
		}
	

        public SubProgSimpleParams Params
        {
            get;
            protected set;
        }

        public SubProgSimpleResult Result {
			get;
			set;
		}

		public WebService(string pName, SubProgSimpleParams pParams) {
			this.Name = pName;
			this.Params = pParams;
		}

   

        public int CodeRetour
        {
            get
            {
                return this.Result.CodeRetour;
            }
        }

        public string MessageRetour
        {
            get
            {
                return this.Result.MessageRetour;
            }
        }
		

		/// <summary>
        /// Fonction permettant la recuperation d'un field.
        /// </summary>
        /// <param name="pFieldName">Nom du field recherché</param>
        /// <returns>Valeur associée au field</returns>
        public string GetField(string pFieldName)
        {
			return Result.GetTagValue(pFieldName);
        }

        public Dictionary<string, string> GetFields()
        {
			return Result.GetTagDictionary();
		}

		public X3Table GetTable() {
			return this.Result.GetTable();
		}

		public X3Table GetTable(string group) {
			return this.Result.GetTable(group);
		}
			
        public decimal GetDecimal(string pFieldName)
        {
            return ConvertWS.ToDecimal(this.GetField(pFieldName), pFieldName);
        }

        public bool GetBoolean(string pFieldName)
        {
            // True only for the exact text "2", matching ConvertWS.BoolToX3int; "1", "true" or any
            // other text reads as false.
            return this.GetField(pFieldName).Equals("2");
        }

        public DateTime GetDateTime(string pDateFieldName, string pTimeFieldName)
        {
            // The error label joins both names, so fields A and B give "A-B".
            return ConvertWS.ToDateTime(this.GetField(pDateFieldName), this.GetField(pTimeFieldName),
                pDateFieldName + "-" + pTimeFieldName);
        }

        public DateTime? GetNullableDateTime(string pDateFieldName, string pTimeFieldName)
        {
            // Dates outside the accepted window come back as null, and this includes the MinValue
            // returned for an empty date string.
            return NullifyDateTime(GetDateTime(pDateFieldName, pTimeFieldName));
        }

        public DateTime GetDate(string pFieldName)
        {
            return ConvertWS.ToDate(this.GetField(pFieldName), pFieldName);
        }

        public DateTime? GetNullableDate(string pFieldName)
        {
            return NullifyDateTime(GetDate(pFieldName));
        }

        public Int32 GetInt32(string pFieldName)
        {
            return ConvertWS.ToInt32(this.GetField(pFieldName), pFieldName);
        }

        public Int64 GetInt64(string pFieldName)
        {
            return ConvertWS.ToInt64(this.GetField(pFieldName), pFieldName);
        }

		private DateTime? NullifyDateTime (DateTime pRawDate) {
            // Values strictly before the lower bound or after the upper bound count as no date;
            // the bounds themselves pass through.
            DateTime pMinDate = new DateTime(1879, 12, 31);
            DateTime pMaxDate = new DateTime(2900, 1, 1);
			if (pRawDate < pMinDate) {
				return null;
			} 
            if (pRawDate > pMaxDate){
                return null;
            }
			return pRawDate;
		}

		public virtual string ParamsToString() {
			// The output format depends on which parser WebServiceManager.ParamParser refers to
			// when this runs.
			return this.Name + Environment.NewLine + 
				WebServiceManager.ParamParser.Serialize (this.Params, this.Name) + Environment.NewLine;
		}

		public virtual string ResultToString() {
			// Shows the reply exactly as received, not the decoded values.
			return this.Name + Environment.NewLine + 
				this.Result.RawResult + Environment.NewLine;
		}

		public override string ToString(){
			// Only the request side is shown.
			return this.ParamsToString();
		}

    }
}
