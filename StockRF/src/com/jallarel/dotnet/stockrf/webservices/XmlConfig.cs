/*
 * Reads an XML settings file, creating it with default content first if it does not exist, and
 * exposes typed lookups over it. The constructor loads the document once and keeps its root
 * element. Every getter then queries relative to that root, either through the dotted-path helpers
 * Get, GetInt and GetXmlElements or through the section readers for server access, languages,
 * update server and the debug flag. GetUpdateServer also copies its result into the static
 * UpdateServer property, which stays unset until that method has been called on some instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace com.jallarel.dotnet.stockrf.webservices
{
    public class XmlConfig
    {
        #region membres
        /// <summary>
        /// Path of the settings file. CreateDefaultConfigFile writes to it, so it is assigned
        /// before the existence check.
        /// </summary>
        protected String m_XmlFile;
        protected XmlDocument m_Document;
        protected XmlNode m_Root;
        /// <summary>
        /// Static copy of the last value returned by GetUpdateServer, readable without an instance.
        /// Only that method writes it.
        /// </summary>
        public static String UpdateServer { get; protected set; }
        #endregion

        public XmlConfig(String pXmlFile)
        {
            m_XmlFile = pXmlFile;
            // The default file must be written before Load, which would otherwise fail on a
            // missing file. An existing file is never overwritten.
            if (!File.Exists(pXmlFile))
            {
                CreateDefaultConfigFile();
            }

            m_Document = new XmlDocument();
            // With no resolver, loading does not fetch external resources such as DTDs referenced
            // by the file.
            m_Document.XmlResolver = null;
            m_Document.Load(pXmlFile);
            // All later lookups start from the document element, so keys leave out the root tag,
            // e.g. "access" rather than "config.access".
            m_Root = m_Document.DocumentElement;
        }

        public List<WebServiceAccess> GetWebServiceAccess()
        {
            List<WebServiceAccess> serveurs = new List<WebServiceAccess>();
            // Each access element directly under the root yields one entry, in document order.
            // With none, the list is empty.
            foreach (XmlNode lWSAccess in GetXmlElements("access"))
            {
                XmlElement lEl = lWSAccess as XmlElement;
                if (lEl != null)
                {
                    try
                    {
                        serveurs.Add(new WebServiceAccess(
                            lEl.GetAttribute("url"),
                            lEl.GetAttribute("alias"),
                            lEl.GetAttribute("poolid"),
                            lEl.GetAttribute("login"), lEl.GetAttribute("password"))
                            );
                    }
                    catch (Exception e)
                    {
                        // Any failure while building one entry aborts the whole read and wraps the
                        // original exception.
                        throw new Exception(
                            "Attribut de configuration manquant", e
                            );
                    }
                }
            }
            return serveurs;
        }

        public bool GetDebugInformations()
        {
            bool debugMode = false;
            // Every debug element is visited and each one overwrites the flag, so the last one
            // wins.
            foreach (XmlNode lLanguageNode in
                GetXmlElements("debug"))
            {
                XmlElement lEl = lLanguageNode as XmlElement;
                if (lEl != null)
                {
                    try
                    {
                        // The comparison is exact and case-sensitive: "true" enables it, while
                        // "True" or a missing attribute leaves it false.
                        debugMode = lEl.GetAttribute("passwordCheckDisplayed").Equals("true");
                    }
                    catch (Exception)
                    {
                        debugMode = false;
                    }
                }
            }
            return debugMode;
        }

        public List<LanguageConfig> GetLanguages()
        {

            List<LanguageConfig> languages = new List<LanguageConfig>();
            foreach (XmlNode lLanguageNode in
                GetXmlElements("language"))
            {
                XmlElement lEl = lLanguageNode as XmlElement;
                if (lEl != null)
                {
                    try
                    {
                        LanguageConfig lang = new LanguageConfig(lEl.GetAttribute("lan"));
                        // Languages not reported as supported are skipped without raising an
                        // error.
                        if (com.jallarel.dotnet.stocksrf.webservices.LanguageManager.IsLanguageSupported(lang))
                        {
                            languages.Add(lang);
                        }
                    }
                    catch (ArgumentException e)
                    {
                        // An ArgumentException is reported as a culture the operating system does
                        // not support. The general catch below turns any other failure into a
                        // missing-attribute error.
                        throw new Exception(
                            "Culture de l'attribut lan non supporté par l'OS", e
                            );
                    }
                    catch (Exception e)
                    {
                        throw new Exception(
                            "Attribut de langue manquant", e
                            );
                    }
                }
            }

            // If no language survives the filter, fr-FR is returned alone, so callers always get
            // at least one language.
            if (languages.Count.Equals(0))
            {
                languages.Add(new LanguageConfig("fr-FR"));
            }

            return languages;
        }


        public String GetUpdateServer()
        {
            String serveur = string.Empty;
            foreach (XmlNode lLanguageNode in
                GetXmlElements("update"))
            {
                XmlElement lEl = lLanguageNode as XmlElement;
                if (lEl != null)
                {
                    try
                    {
                        // Only the first update element is read, and break stops at it. With no
                        // update element the result stays empty.
                        serveur = lEl.GetAttribute("url");
                        break;
                    }
                    catch (Exception e)
                    {
                        throw new Exception(
                            "Attribut de langue manquant", e
                            );
                    }
                }
            }
            // Published through the static property so other code can read it after this call.
            UpdateServer = serveur;
            return serveur;
        }

        #region default config
        /// <summary>
        /// Default file: a config root with one access entry, four language entries (fr-FR, en-US,
        /// es-ES, pt-PT), an update entry, and a debug entry with passwordCheckDisplayed set to
        /// false.
        /// </summary>
        private const string DEFAULT_CONFIG_CONTENT = "<config>\r\n\t            <access url=\"\" alias=\"\"/>\r\n                <language lan=\"fr-FR\"/>\r\n                <language lan=\"en-US\"/>\r\n                <language lan=\"es-ES\"/>\r\n                <language lan=\"pt-PT\"/>\r\n\t            <update url=\"\"/>\r\n                <debug passwordCheckDisplayed=\"false\"/>\r\n            </config>";

        private void CreateDefaultConfigFile()
        {
            // StreamWriter creates the file at m_XmlFile. WriteLine adds a trailing line break
            // after the content.
            var cStream = new StreamWriter(m_XmlFile);
            cStream.WriteLine(DEFAULT_CONFIG_CONTENT);
            cStream.Close();
        }
        #endregion

        #region public methods
        /// <summary>
        /// clé de la valeur à rechercher : niveau.subniveau.subsubniveau.value
        /// </summary>
        /// <param name="pKey"></param>
        /// <returns></returns>
        public String Get(String pKey)
        {
            // Each dot-separated segment selects one child level. For example, "a.b" reads the
            // value attribute of the first b under the first a under the root.
            String[] lKeys = pKey.Split('.');
            XmlNode lCurrentNode = m_Root;
            foreach (String lKey in lKeys)
            {
                lCurrentNode = lCurrentNode.SelectSingleNode(lKey);
                if (lCurrentNode == null)
                {
                    // A missing segment at any depth fails with the full key, not just the segment
                    // that was absent.
                    throw new ConfigException(
                        pKey, "Balise de configuration " + pKey + " introuvable");
                }
            }

            return (lCurrentNode as XmlElement).GetAttribute("value");
        }

        public int GetInt(String pKey)
        {
            String lValue = Get(pKey);
            // An absent or empty value attribute reads as 0 rather than as an error.
            if (string.IsNullOrEmpty(lValue))
            {
                return 0;
            }

            try
            {
                return Int32.Parse(lValue);
            }
            catch (Exception)
            {
                // Anything Int32.Parse rejects, such as "4.2" or a number beyond the Int32 range,
                // becomes an InvalidDataException naming the key.
                throw new InvalidDataException(
                    "Valeur incorrecte pour la balise de configuration " +
                    pKey + " (Entier attendu)"
                    );
            }
        }

        /// <summary>
        /// clé de la valeur à rechercher : niveau.subniveau.subsubniveau
        /// </summary>
        /// <param name="pKey"></param>
        /// <returns></returns>
        public List<XmlNode> GetXmlElements(String pKey)
        {
            String[] lKeys = pKey.Split('.');

            return GetXmlElements(m_Root, lKeys);
        }
        #endregion

        private List<XmlNode> GetXmlElements(XmlNode pElement, String[] pKeys)
        {
            // Each segment is passed to SelectNodes as an XPath expression relative to the current
            // node.
            XmlNodeList lNodes = pElement.SelectNodes(pKeys[0]);
            if (pKeys.Length > 1)
            {
                List<XmlNode> lReturnList = new List<XmlNode>();
                foreach (XmlNode lNode in lNodes)
                {
                    // Recurses on the remaining segments for every match and flattens the results.
                    // For example, "a.b" gathers every b under every a of the root, in document
                    // order.
                    lReturnList.AddRange(
                        GetXmlElements(lNode, pKeys.Skip(1).ToArray())
                        );
                }
                return lReturnList;
            }
            else
            {
                // At the last segment the matches are copied into a List<XmlNode>, the return type
                // that both branches share.
                List<XmlNode> lReturnList = new List<XmlNode>();
                foreach (XmlNode lNode in lNodes)
                {
                    lReturnList.Add(lNode);
                }

                return lReturnList;
            }
        }
    }
}
