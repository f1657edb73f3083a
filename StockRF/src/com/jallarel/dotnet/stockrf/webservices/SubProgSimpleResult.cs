/*
 * Holds the decoded reply of one web-service call: the raw text, scalar values by tag name, and
 * tables by group ID, filled through AddValue and AddTable after construction. GetTagValue throws
 * FieldNotFoundInResultWebServiceException when a tag is absent. CodeRetour and MessageRetour
 * instead try the X, Y and then Z variants of the return tags and fall back to 0 or an empty
 * string.
 */
using System;
using System.Collections.Generic;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stockrf.webservices.exceptions;
using System.Linq;

namespace com.jallarel.dotnet.stockrf.webservices
{
    public class SubProgSimpleResult
    {
        public string SubProgName { get; protected set; }
        public string RawResult { get; protected set; }

        private Dictionary<string, string> _TagValueDictionary;
		private Dictionary<string, X3Table> _Tables;

		


        public int CodeRetour
        {
            get
            {
                try
                {
                    // Any failure, whether a missing tag or non-numeric or empty text, moves on to
                    // the next prefix; with no XCODRET and YCODRET="3" the result is 3.
                    return Convert.ToInt32(this.GetTagValue("XCODRET"));
                }
                catch
                {
                    try
                    {
                        return Convert.ToInt32(this.GetTagValue("YCODRET"));
                    }
                    catch
                    {
                        try
                        {
                            return Convert.ToInt32(this.GetTagValue("ZCODRET"));
                        }
                        catch
                        {
                        }
                    }
                }

                // An absent or unreadable return code yields 0, the same as an explicit 0.
                return 0;
            }
        }

        public string MessageRetour
        {
            get
            {
                try
                {
                    // Only a missing tag moves on to the next prefix; an XMESRET that is present
                    // but empty is returned as it is.
                    return this.GetTagValue("XMESRET");
                }
                catch
                {
                    try
                    {
                        return this.GetTagValue("YMESRET");
                    }
                    catch
                    {
                        try
                        {
                            return this.GetTagValue("ZMESRET");
                        }
                        catch
                        {
                        }
                    }
                }

                return String.Empty;
            }
        }


        public SubProgSimpleResult(string subProgName, string rawResult)
        {
            this.SubProgName = subProgName;
            this.RawResult = rawResult;

			this._TagValueDictionary = new Dictionary<string, string>();

			this._Tables = new Dictionary<string, X3Table>();

        }

        public string GetTagValue(string tag)
        {
            String value;

            if (this._TagValueDictionary.TryGetValue(tag, out value))
            {
                return value;
            }

            throw new FieldNotFoundInResultWebServiceException(tag);
        }

        public Dictionary<string, string> GetTagDictionary()
        {
            // Returns the stored dictionary itself, so changes made by the caller affect later
            // lookups.
            return this._TagValueDictionary;
        }

		public X3Table GetTable() {
            // Throws InvalidOperationException when no table has been added, unlike
            // GetTable(group), which returns null.
            return this._Tables?.Values?.First();
		}


		public X3Table GetTable(string group)
		{
			try
			{
				// A missing group or a null key returns null instead of throwing.
				return this._Tables[group];
			}
			catch (Exception) 
			{
				return null;
			}
		}


        public virtual void AddValue(string name, string value)
        {
            // A repeated name overwrites the earlier value.
            this._TagValueDictionary[name] = value;
        }


		public virtual void AddTable(string groupId, X3Table table)
        {
			// Keyed by the groupId given, which need not equal the table's own ID.
			this._Tables[groupId] = table;
		}
    }
}
