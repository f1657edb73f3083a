/*
 * Serializes call parameters to JSON following a per-service layout from WebServiceManager; each
 * description group becomes one top-level property named by its code. Normal groups become an
 * object holding the scalar fields that the group lists, taken from Params. Other groups become an
 * array built from the table in Tables whose key equals the group code. Fields missing from Params
 * are left out, except the line-count fields, which are filled from the Table's line count.
 */
using System;
using System.Collections.Generic;
using com.jallarel.dotnet.stockrf.webservices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using com.jallarel.dotnet.stockrf.webservices.exceptions;
using com.jallarel.dotnet.stocksrf.models;

namespace com.jallarel.dotnet.stockrf.webservices { 
	public class SubProgSimpleParamsParserJson : interfaces.ISubProgSimpleParamsParsingService
    {

		public string Serialize(SubProgSimpleParams simpleParameter, string webServiceName)
        {
            try {
                // A null parameter set yields an empty string, not "null" or "{}".
                if (simpleParameter == null) {
                    return string.Empty;
                }

                string chaineJson = SimpleParamsToJson(simpleParameter, webServiceName);

                return chaineJson;
            } catch (Exception ex) {
                // Any failure while building the JSON is rethrown with the service name in the
                // message.
                throw new Exception("Erreur en serialization json " + webServiceName, ex);
            }
        }

        protected virtual String SimpleParamsToJson(SubProgSimpleParams simpleParameter, string webServiceName)
        {
            JObject flux = new JObject();

            // The order of groups in the description sets the order of properties in the output.
            List<WebServiceDescriptionGroup> listGroupDescription = WebServiceManager.getWebServiceDescriptionEntryGroups(webServiceName);

            foreach (WebServiceDescriptionGroup group in listGroupDescription)
            {
                WebServiceDescriptionGroup.GroupeTypes type = group.Type;
                //Groupe normal
                if (type.Equals(WebServiceDescriptionGroup.GroupeTypes.Normal))
                {
                    JObject theJObject = new JObject();

                    foreach (KeyValuePair<string, string> field in group.Fields)
                    {
                        // Only fields declared in the group are written, and extra keys in Params
                        // are ignored.
                        if (simpleParameter.Params.ContainsKey(field.Key))
                        {
                            theJObject[field.Key] = simpleParameter.Params[field.Key];
                        }
                        else
                        {
                            // When not set explicitly, these three names receive the line count of
                            // the first table as a JSON number; with no table added this throws,
                            // and Serialize wraps the error.
                            if (field.Key.Equals("XNBLIGS") || field.Key.Equals("YNBLIGS") || field.Key.Equals("ZNBLIGS"))
                            {
								theJObject[field.Key] = simpleParameter.Table.Lines.Count();
                            }
                        }
                    }

                    flux[group.Code] = theJObject;
                }
                else
                {
                    // Tables are keyed by table ID, so a table is written only when its ID matches
                    // the group code; with no match the group is left out entirely.
                    foreach (KeyValuePair<string, X3Table> theTable in simpleParameter.Tables.Where(t => t.Key.Equals(group.Code)))
                    {
                        JArray theJArray = new JArray();
                        foreach (X3TableLine theTableLine in theTable.Value.Lines)
                        {
                            JObject theJObject = new JObject();
                            // Each line becomes one object of its field name and value pairs.
                            foreach (KeyValuePair<string, string> field in theTableLine.AsDictionnary())
                            {
                                theJObject[field.Key] = field.Value;
                            }
                            theJArray.Add(theJObject);
                        }

                        flux[group.Code] = theJArray;
                    }
                }
            }


			// Default formatting gives compact JSON, e.g.
			// {"G1":{"A":"1","XNBLIGS":2},"T1":[{"F":"x"}]}.
			return JsonConvert.SerializeObject(flux);
        }
	}
}
