/*
 * Collects the input of a web-service call: named scalar fields as strings in Params, and any
 * number of tables keyed by their ID in Tables. Each Set overload turns its value into the string
 * form that the serializers write out unchanged, so formatting is decided here. The Table property
 * is a view over Tables: reading it returns the first stored table, and setting it adds a table
 * only when its ID is new.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace com.jallarel.dotnet.stockrf.webservices
{
    public class SubProgSimpleParams
    {
        public Dictionary<string, string> Params { get; protected set; }
		public X3Table Table
		{
            // Null when no table has been added; assignments go through SetTable, so they never
            // replace a table already stored under the same ID.
            get => GetTable();
			set => SetTable(value);
		}

        public Dictionary<string, X3Table> Tables { get; }

        public SubProgSimpleParams()
        {
            Params = new Dictionary<string, string>();
            Tables = new Dictionary<string, X3Table>();
            // Assigning null goes through SetTable and is ignored, so Tables starts empty.
            Table = null;
        }

        /// <summary>
        /// Writes by key, so setting the same field twice keeps only the last value.
        /// </summary>
        public void Set(string pFieldName, string pValue)
        {
            this.Params[pFieldName] = pValue;
        }

        public void Set(string pFieldName, decimal pValue)
        {
            // Stored with a dot as decimal separator, whatever the device culture.
            this.Params[pFieldName] = ConvertWS.ToX3XMLDecimal(pValue);
        }

        public void Set(string pFieldName, int pValue)
        {
            this.Params[pFieldName] = pValue.ToString();
        }

        public void Set(string pFieldName, long pValue)
        {
            this.Params[pFieldName] = pValue.ToString();
        }

        public void Set(string pFieldName, DateTime? pValue)
        {
            // A null date is sent as an empty string; otherwise it is sent as the eight-digit
            // date, with the time dropped.
            this.Params[pFieldName] = pValue.HasValue ? ConvertWS.ToString(pValue.Value) : "";
        }

        public void Set(string pFieldName, char[] pValue)
        {
            this.Params[pFieldName] = new string(pValue);
        }

        public void Set(string pFieldName, bool pValue)
        {
            // Booleans become "1" or "0" here, unlike ConvertWS.BoolToX3int, which gives 2 or 1.
            this.Params[pFieldName] = pValue ? "1" : "0";
        }

		public string Get (string pFieldName) {
			// Throws KeyNotFoundException when the field was never set.
			return this.Params [pFieldName];
		}

      

        public override string ToString()
        {
            // Starts with "{" and the comma-joined key=value pairs plus a space, so an empty
            // Params with no tables prints "{ }".
            String myToString =  "{" +
                    String.Join(",",this.Params.Select(kv => kv.Key + "=" + kv.Value).ToArray()) + " ";


            if (this.Table != null)
            {
                myToString += "[" + this.Table?.ToString() + "] ";
            }

            foreach (KeyValuePair<string, X3Table> item in this.Tables)
            {
                myToString += item.Key;
                myToString += "[" + item.Value?.ToString() + "] ";
            }
        
            myToString += "}";
    
            return myToString;
        }

        public virtual void AddTable(X3Table table)
        {
            // A table whose ID is already present replaces the earlier one; a null table or null
            // ID throws.
            Tables[table.ID] = table;
        }

       
        public X3Table GetTable()
        {
            if (Tables != null && Tables.Values.Count > 0)
            {
                return this.Tables?.Values?.First();
            }

            return null;
        }

		public void SetTable(X3Table table)
		{
            if (table != null)
            {
                // Unlike AddTable, this keeps an existing table with the same ID, so setting Table
                // can add a table but never replace one.
                if (!this.Tables.ContainsKey(table?.ID))
                {
                    this.AddTable(table);
                }
            }
		}  
    }
}
