using System;
using com.jallarel.dotnet.stockrf.webservices;
using System.Xml;
using com.jallarel.dotnet.stockrf.webservices.interfaces;
using com.jallarel.dotnet.stockrf.webservices.exceptions;
using System.Collections.Generic;

namespace com.jallarel.dotnet.stockrf.xamarin.android.webservices {
    /// <summary>
    /// Reads the XML result of an ERP sub-program call into named field values and named tables;
    /// any parsing failure surfaces as a ResultParseWebServiceException.
    /// </summary>
    public class SubProgSimpleResultParserXml : ISubProgSimpleResultParsingService
    {
		public static string TagGroup = "GRP";
		public static string TagTable = "TAB";
		public static string AttributeName = "NAME";
		public static string AttributeId = "ID";
		public static string AttributeSize = "SIZE";
        public static string ResultGroupNameStartsWith = "S";
        public static string ErrorGroupNameStartsWith = "ERR";


        /// <summary>
        /// Décode un resultat en fonction d'un parsing en fonction du format défini
        /// </summary>
        /// <param name="subProgName"></param>
        /// <param name="rawResult"></param>
        /// <returns></returns>
        public virtual SubProgSimpleResult Deserialize(string subProgName, string rawResult)
        {
            SubProgSimpleResult parsingResult;

            try
            {
                XmlNode root = this.Parse(rawResult);

                // Fields and tables are both read from the same root, so one document gives both;
                // a duplicate field NAME across useful groups makes Add throw and fails the whole
                // call.
                var tagDico = this.ParseToDictionary(root);
                var tablesDico = this.ParseToTables(root);

                parsingResult = new SubProgSimpleResult(subProgName, rawResult);

                foreach (var item in tagDico) 
                {
                    parsingResult.AddValue(item.Key, item.Value);
                }

                foreach (var item in tablesDico) 
                {
                    parsingResult.AddTable(item.Key, item.Value);
                }
            }
            catch (Exception e)
            {
                // Wraps every failure, including ones already of this type, so callers only need
                // to catch one exception kind.
                throw new ResultParseWebServiceException(e);
            }

            return parsingResult;
        }

        /// <summary>
        /// Fonction qui parse le resultat et renvoit la racine du document.
        /// </summary>
        /// <param name="flow">Flux d'entrée à parser</param>
        /// <returns>Racine du document parsé</returns>
        protected virtual XmlNode Parse(string flow)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external entities and DTDs referenced by the result are not
                // fetched while loading.
                doc.XmlResolver = null;
                doc.LoadXml(flow);

                return doc.DocumentElement;
            }
            catch (Exception e) 
            {
                throw new ResultParseWebServiceException(e);
            }
        }

        protected virtual Dictionary<string, string> ParseToDictionaryOld(XmlNode root)
        {
            Dictionary<string, string> resultDictionary = new Dictionary<string, string>();

            // Searched in this order, the first group holding a NAME wins, because later
            // duplicates are skipped rather than overwritten.
            GenerateXmlNodeListToDictionary("//RESULT//GRP[@ID='S1']", root, resultDictionary);
            GenerateXmlNodeListToDictionary("//RESULT//GRP[@ID='S2']", root, resultDictionary);
            GenerateXmlNodeListToDictionary("//RESULT//GRP[@ID='S3']", root, resultDictionary);
            GenerateXmlNodeListToDictionary("//RESULT//GRP[@ID='ERR']", root, resultDictionary);

            return resultDictionary;
        }


        protected virtual X3Table ParseToTable(XmlNode root) 
		{
			// All S1 to S3 tables are merged into this single table, one line per LIN in document
			// order.
			X3Table table = new X3Table(0, "");

			GenerateXmlNodeListToTable ("//RESULT//TAB[@ID='S1']", root, table);
			GenerateXmlNodeListToTable ("//RESULT//TAB[@ID='S2']", root, table);
			GenerateXmlNodeListToTable ("//RESULT//TAB[@ID='S3']", root, table);

			return table;
		}

        /// <summary>
        /// Fonction qui convertit un document XML brut en dictionnaire.
        /// </summary>
        /// <param name="root">Racine du document parsé</param>
        /// <returns>Dictionnaire [tag, valeur] des tags du resultat</returns>
        protected virtual Dictionary<string, string> ParseToDictionary(XmlNode root)
        {
            Dictionary<string, string> resultDictionary = new Dictionary<string, string>();

            //Gestion des groupes de tags
            foreach (XmlNode groupNode in root.ChildNodes)
            {
                //Pour chaque groupe de tags
                if (groupNode.Name.Equals(SubProgSimpleResultParserXml.TagGroup))
                {
                    var idAttribute = groupNode.Attributes.GetNamedItem(SubProgSimpleResultParserXml.AttributeId);

                    //Si le groupe de tags est un groupe de tags utiles
                    if (idAttribute.Value.StartsWith(ResultGroupNameStartsWith) || idAttribute.Value.Equals(ErrorGroupNameStartsWith))
                    {
                        //Pour chaque tag du groupe
                        foreach (XmlNode tagNode in groupNode.ChildNodes)
                        {
                            //On récupère le nom le tag et on l'ajout dans un dictionnaire (nom du tag => valeur du tag)
                            var nameAttribute = tagNode.Attributes.GetNamedItem(SubProgSimpleResultParserXml.AttributeName);
                            // Add, not the indexer: a second field with the same NAME throws
                            // instead of silently replacing the first.
                            resultDictionary.Add(nameAttribute.Value, tagNode.InnerText);
                        }
                    }
                }
            }
            return resultDictionary;
        }


		protected virtual Dictionary<string, X3Table> ParseToTables(XmlNode root)
		{
			Dictionary<string, X3Table> resultDictionary = new Dictionary<string, X3Table>();

			//Gestion des tables
			foreach (XmlNode tabNode in root.ChildNodes)
			{
				//Pour chaque table
				if (tabNode.Name.Equals(SubProgSimpleResultParserXml.TagTable))
				{
					var idAttribute = tabNode.Attributes.GetNamedItem(SubProgSimpleResultParserXml.AttributeId);
					var sizeAttribute = tabNode.Attributes.GetNamedItem(SubProgSimpleResultParserXml.AttributeSize);

					//Si la table est une table utile
					if (idAttribute.Value.StartsWith(ResultGroupNameStartsWith))
					{
						// SIZE is taken as declared and is not checked against the number of lines
						// actually read.
						var theTable = new X3Table(Convert.ToInt32(sizeAttribute.Value), idAttribute.Value);

						//Pour chaque ligne dans la table
						foreach (XmlNode lineNode in tabNode.ChildNodes)
						{
							//On crée une nouvelle ligne 
							var theLine = new X3TableLine();

							//On récupère le nom le tag et on l'ajout à la ligne
							//Pour chaque tag du groupe
							foreach (XmlNode tagNode in lineNode.ChildNodes)
							{
								var nameAttribute = tagNode.Attributes.GetNamedItem(SubProgSimpleResultParserXml.AttributeName);
								theLine.Add(nameAttribute.Value, tagNode.InnerText);
							}

							theTable.Add(theLine);

						}

                        resultDictionary.Add(theTable.ID, theTable);
					}
				}
			}
			return resultDictionary;
		}


        /// <summary>
        /// Fonction qui parse le resultat en cherchant tag-valeur simples due type <FLD NAME=xx>valeur</FLD> pour le convertir en dictionnaire.
        /// </summary>
        /// <param name="path">Racine de recherche</param>
        /// <param name="root">Racine du document parsé</param>
        /// <param name="resultDictionary">Dictionnaire des donnees de retour</param>
        protected virtual void GenerateXmlNodeListToDictionary(string path, XmlNode root, Dictionary<string, string> resultDictionary) 
		{
			if (!root.SelectNodes (path).Count.Equals (0)) {
				foreach (XmlNode node in root.SelectNodes(path + "//*")) {
					// Uses the indexer on Attributes, so a descendant without NAME throws a
					// NullReferenceException.
					if (!resultDictionary.ContainsKey (node.Attributes ["NAME"].Value)) {
						resultDictionary.Add (node.Attributes ["NAME"].Value, node.InnerText);
					}
				}
			}
		}


		protected virtual void GenerateXmlNodeListToTable(string path, XmlNode root, X3Table table) 
		{
			var xmlNodeList = root.SelectNodes (path);

			if (!xmlNodeList.Count.Equals (0)) {
				foreach (var node in xmlNodeList) {

					foreach (XmlNode lineNode in ((XmlNode)node).ChildNodes) {
						X3TableLine theLine = new X3TableLine ();
						foreach (XmlNode tagNode in lineNode.ChildNodes) {

							theLine.Add (tagNode.Attributes ["NAME"].Value, tagNode.InnerText);
						}
					
						table.Add (theLine);

					}
				}

			}
		}


        /// <summary>
        /// Fonction qui recherche dans le resultat une valeur associée à un nom de champ.
        /// </summary>
        /// <param name="root">Racine du document parsé</param>
        /// <param name="pFieldName">Nom du field à chercher dans le document parsé</param>
        /// <returns>Valeur du field</returns>
        protected virtual string GetField(string pFieldName, XmlNode root)
        {
            if (root == null)
            {
                throw new ResultParseWebServiceException(null);
            }

            // The field name is placed directly into the XPath; a name containing a single quote
            // makes the expression invalid.
            XmlNode theNode = root.SelectSingleNode("//GRP/FLD[@NAME='" + pFieldName + "']");
            if (theNode == null)
            {
                throw new FieldNotFoundInResultWebServiceException(pFieldName);
            }

            return theNode.InnerText;
        }


        protected virtual int GetTableLineNumber(XmlNode root, Dictionary<string, string> tagValueDictionary)
		{
			return this.GetLineNumber (root);
		}


        /// <summary>
        /// Fonction qui recherche le nombre de ligne dans la table
        /// </summary>
        /// <param name="root">Racine du document parsé</param>
        /// <returns></returns>
        protected virtual int GetLineNumber(XmlNode root)
        {
            int numberOfLines = 0;

            try
            {
                numberOfLines = Convert.ToInt32(this.GetField("XNBLIGS", root));
            }
            catch (Exception)
            {
                try
                {
                    numberOfLines = Convert.ToInt32(this.GetField("YNBLIGS", root));
                }
                catch (Exception)
                {
                    try
                    {
                        numberOfLines = Convert.ToInt32(this.GetField("ZNBLIGS", root));
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return numberOfLines;
        }

    }
}
