/*
 * Stores one row as a name-to-string map and converts values on the way in and out. The Add
 * overloads turn numbers into strings, with decimals going through ConvertWS.ToX3XMLDecimal, and
 * the typed getters parse the string back through ConvertWS, passing the field name along. Adding
 * the same name twice keeps the last value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.jallarel.dotnet.stockrf.webservices
{
    /// <summary>
    /// One line of a table: column values by name, read with the same conventions as WebService.
    /// </summary>
    public class X3TableLine
    {
        private readonly Dictionary<string, string> _Values = new Dictionary<string, string>();

        public void Add(string name, string value)
        {
            _Values[name] = value;
        }

        public void Add(string name, int value)
        {
            _Values[name] = value.ToString();
        }

        public void Add(string name, long value)
        {
            _Values[name] = value.ToString();
        }

        public void Add(string name, decimal value)
        {
            _Values[name] = ConvertWS.ToX3XMLDecimal(value);
        }

        public string Get(string name)
        {
            if (_Values.TryGetValue(name, out string value))
            {
                return value;
            }
            // Because every typed getter goes through Get, an absent name throws this exception
            // from all of them.
            throw new exceptions.FieldNotFoundInResultWebServiceException(name);
        }

        public decimal GetDecimal(string name) => ConvertWS.ToDecimal(Get(name), name);

        public int GetInt32(string name) => ConvertWS.ToInt32(Get(name), name);

        public long GetInt64(string name) => ConvertWS.ToInt64(Get(name), name);

        /// <summary>
        /// Only the exact string "2" reads as true; "1", "0" or any other value gives false.
        /// </summary>
        public bool GetBoolean(string name) => Get(name).Equals("2");

        public DateTime GetDate(string name) => ConvertWS.ToDate(Get(name), name);

        public IEnumerable<KeyValuePair<string, string>> AsDictionnary()
        {
            return _Values;
        }

        public override string ToString()
        {
            // Pairs appear in dictionary enumeration order, for example "A=1,B=2".
            return string.Join(",", _Values.Select(kv => kv.Key + "=" + kv.Value));
        }
    }
}
