/*
 * Turns the raw JSON text returned by a sub-program call into a SubProgSimpleResult. Deserialize
 * parses the text and keeps only the top-level properties whose names start with the result or
 * error prefix. It hands each one to DeserializeGroup, which sends an object to DeserializeFields
 * as flat name/value pairs and an array to DeserializeTable, one X3TableLine per element gathered
 * into an X3Table. Any exception on the way, including malformed JSON, reaches the caller as a
 * ResultParseWebServiceException.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stockrf.webservices.exceptions;
using com.jallarel.dotnet.stockrf.webservices.interfaces;

namespace com.jallarel.dotnet.stockrf.xamarin.android.webservices
{
    public class SubProgSimpleResultParserJson : ISubProgSimpleResultParsingService
    {
        /// <summary>
        /// Both prefixes are public and mutable, so changing them changes which groups every later
        /// Deserialize call keeps; a name such as "ERR01" does not start with "S", so both tests
        /// are needed.
        /// </summary>
        public static string ResultGroupNameStartsWith = "S";
        public static string ErrorGroupNameStartsWith = "ERR";

        public virtual SubProgSimpleResult Deserialize(string subProgName, string rawResult)
        {
            SubProgSimpleResult result = null;

            try
            {
                result = new SubProgSimpleResult(subProgName, rawResult);

                JObject jObj = JObject.Parse(rawResult);
                 
               // Other top-level keys are skipped silently; for example "S1" and "ERR01" are
               // processed, while "X1" is ignored.
               foreach (var subProgGroup in jObj.Properties().Where(p => p.Name.StartsWith(ResultGroupNameStartsWith) || p.Name.StartsWith(ErrorGroupNameStartsWith) ) )
                {
                    Console.WriteLine(subProgGroup.Name);
                    DeserializeGroup( result, subProgGroup );
                }

            }
            catch ( Exception e )
            {
                // The original exception is kept as the inner exception, so a JSON syntax error or
                // a cast failure in DeserializeTable can still be told apart.
                throw new ResultParseWebServiceException(e);
            }
            return result;
        }

        /// <summary>
        /// A group whose value is neither an object nor an array, such as a plain string, number or
        /// null, adds nothing to the result.
        /// </summary>
        protected virtual void DeserializeGroup( SubProgSimpleResult result, JProperty group )
        {
            if (group.Value.Type.Equals(JTokenType.Object))
            {
                DeserializeFields(result, group.Name, group.Value.ToObject<JObject>());
            } 
            else if (group.Value.Type.Equals(JTokenType.Array))
            {
                DeserializeTable( result, group.Name, group.Value.ToObject<JArray>() );
            }
        }

        protected virtual void DeserializeFields(SubProgSimpleResult result, string groupId, JObject group )
        {
            // groupId is not used here; each field is added under its own name only, without the
            // name of its group.
            foreach  (var x3Field in group.Properties() )
            {
                result.AddValue( x3Field.Name, x3Field.Value.ToString() );
            }
        }

        protected virtual void DeserializeTable(SubProgSimpleResult result, string groupId, JArray groupLines)
        {
            X3Table table = new X3Table(0, groupId);

            // Each array element is cast to JObject, so an element of any other type throws
            // InvalidCastException, which Deserialize wraps.
            foreach ( JObject groupLine in groupLines )
            {
                X3TableLine tableLine = new X3TableLine();

                foreach ( var x3TableField in groupLine.Properties() )
                {
                    // ToString on a nested object or array yields its JSON text, so nested
                    // structures end up as strings in the line rather than as nested values.
                    tableLine.Add(x3TableField.Name, x3TableField.Value.ToString());
                }
                table.Add(tableLine);
            }

            result.AddTable(groupId, table);
        }
    }
}
