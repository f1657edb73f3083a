/*
 * Serializes call parameters to a flat XML string without consulting any service description. A
 * PARAM root holds one FLD per scalar field, then one TAB per table with numbered LIN elements
 * made of FLD children. Names, values and table IDs pass through SecurityElement.Escape, so
 * characters such as <, & and quotes are written as entities. Only the table returned by the Table
 * property gets an extra XNBLIGS field after its TAB.
 */
using System;
using System.Collections.Generic;
using com.jallarel.dotnet.stockrf.webservices;
using System.Text;
using System.Security;
using com.jallarel.dotnet.stockrf.webservices.exceptions;

namespace com.jallarel.dotnet.stockrf.webservices {
    public class SubProgSimpleParamsParserXml : interfaces.ISubProgSimpleParamsParsingService
    {

        public string Serialize(SubProgSimpleParams simpleParameter, string webServiceName)
        {
            try {
                // A null parameter set yields an empty string rather than an empty PARAM element.
                if (simpleParameter == null) {
                    return string.Empty;
                }

                return this.SimpleParamsToXml(simpleParameter);
            } catch (Exception ex) {
                // Any failure is rethrown with the service name in the message.
                throw new Exception("Erreur en serialization xml " + webServiceName, ex);
            }
        }

        /// <summary>
        /// Fonction qui traduit les paramètres d'un appel en format XML.
        /// </summary>
        /// <param name="simpleParameter">Les paramètres à traduire</param>
        /// <returns>Une chaîne XML des paramètres</returns>
        protected string SimpleParamsToXml(SubProgSimpleParams simpleParameter)
        {
            StringBuilder rawParam = new StringBuilder("<PARAM>");
            
            foreach (KeyValuePair<string, string> field in simpleParameter.Params)
            {
                // Scalar fields come first, in the enumeration order of Params.
                rawParam.Append("<FLD NAME='" + SecurityElement.Escape(field.Key) + "'>" + SecurityElement.Escape(field.Value) + "</FLD>");
            }

			// Table is also an entry of Tables, so that table is written here and skipped in
			// the loop below.
			if (simpleParameter.Table!=null) 
			{
				// DIM and SIZE come straight from the table object; SIZE is not recomputed from
				// the lines written.
				rawParam.Append("<TAB DIM='" + simpleParameter.Table.Dim.ToString() + "' ID='"+ SecurityElement.Escape(simpleParameter.Table.ID) +"' SIZE='" + simpleParameter.Table.Size.ToString() + "' >");
				// Line numbers start at 1 and follow the order of Lines.
				int lineCpt = 1;
		        foreach (X3TableLine theTableLine in simpleParameter.Table.Lines)
				{
                    rawParam.Append("<LIN NUM='" + lineCpt.ToString() + "'>");

					foreach (KeyValuePair<string, string> field in theTableLine.AsDictionnary())
					{
						rawParam.Append("<FLD NAME='" + SecurityElement.Escape(field.Key) + "'>" + SecurityElement.Escape(field.Value) + "</FLD>");
					}
                    rawParam.Append("</LIN>");
					lineCpt++;
				}
				rawParam.Append("</TAB>");
				// XNBLIGS takes the table's Size, not the count of LIN elements written.
				rawParam.Append("<FLD NAME='XNBLIGS'>" + simpleParameter.Table.Size.ToString () + "</FLD>");
			}

		    foreach (var table in simpleParameter.Tables)
            {
                // Reference equality is enough because Table is read from this same dictionary.
                if (ReferenceEquals(table.Value, simpleParameter.Table))
                {
                    continue;
                }
                rawParam.Append("<TAB DIM='" + table.Value.Dim.ToString() + "' ID='" + SecurityElement.Escape(table.Value.ID) + "' SIZE='" + table.Value.Size.ToString() + "' >");
                int lineCpt = 1;
                foreach (X3TableLine theTableLine in table.Value.Lines)
                {
                    rawParam.Append("<LIN NUM='" + lineCpt.ToString() + "'>");

                    foreach (KeyValuePair<string, string> field in theTableLine.AsDictionnary())
                    {
                        rawParam.Append("<FLD NAME='" + SecurityElement.Escape(field.Key) + "'>" + SecurityElement.Escape(field.Value) + "</FLD>");
                    }
                    rawParam.Append("</LIN>");
                    lineCpt++;
                }
                rawParam.Append("</TAB>");
            }

            // For one field and a one-line table the output is <PARAM><FLD NAME='A'>1</FLD><TAB
            // DIM='n' ID='T' SIZE='1' ><LIN NUM='1'><FLD NAME='B'>x</FLD></LIN></TAB><FLD
            // NAME='XNBLIGS'>1</FLD></PARAM>.
            rawParam.Append("</PARAM>");
			return rawParam.ToString();

        }

    }
}
