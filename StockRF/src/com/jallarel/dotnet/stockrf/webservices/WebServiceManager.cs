/*
 * Keeps process-wide state for the web-service layer in static members: the flow type with its
 * parameter serializer and result parser, and a cache of sub-program descriptions keyed by name.
 * SetWebServiceParser replaces the three flow members together, without locking. Every method that
 * touches the description cache locks the dictionary itself. A description has to be added by
 * AddWebServiceDescription before getWebServiceDescriptionEntryGroups asks for it, and
 * ClearWebServiceDescriptions empties the cache so that descriptions load again.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using com.jallarel.dotnet.stockrf.webservices.interfaces;
using com.jallarel.dotnet.stocksrf.models;

namespace com.jallarel.dotnet.stockrf.webservices
{
    /// <summary>
    /// The parsers of the active flow, and the descriptions of the sub-programs called since the
    /// last login.
    /// </summary>
    public static class WebServiceManager
    {
        public enum FlowTypes
        {
            Json,
            Xml,
            External
        }

        public static FlowTypes FlowType { get; private set; }
        public static ISubProgSimpleParamsParsingService ParamParser { get; private set; }
        public static ISubProgSimpleResultParsingService ResultParser { get; private set; }

        private static readonly Dictionary<string, WebServiceDescription> _Descriptions = new Dictionary<string, WebServiceDescription>();

        public static void SetWebServiceParser(FlowTypes flowType, ISubProgSimpleParamsParsingService paramParser, ISubProgSimpleResultParsingService resultParser)
        {
            FlowType = flowType;
            ParamParser = paramParser;
            ResultParser = resultParser;
        }

        public static bool WebServiceDescriptionAllReadyLoaded(string name)
        {
            lock (_Descriptions)
            {
                return _Descriptions.ContainsKey(name);
            }
        }

        /// <summary>
        /// Reads a description of the form
        /// &lt;ADXDESC&gt;&lt;GRP NAME="E1" DIM="1"&gt;&lt;FLD NAME="XUSER"/&gt;...&lt;/GRP&gt;...&lt;/ADXDESC&gt;:
        /// each group, its dimension and its fields in order.
        /// </summary>
        public static void AddWebServiceDescription(string name, string xml)
        {
            WebServiceDescription description = new WebServiceDescription(name);
            XmlDocument document = new XmlDocument();
            // LoadXml throws XmlException on malformed XML, and this happens before the cache is
            // touched, so an earlier description of the same name survives.
            document.LoadXml(xml);
            foreach (XmlElement grp in document.GetElementsByTagName("GRP"))
            {
                WebServiceDescriptionGroup group = new WebServiceDescriptionGroup(grp.GetAttribute("NAME"), grp.GetAttribute("DIM"));
                // GetElementsByTagName searches all descendants, so nested FLD elements of this
                // GRP are read as well.
                foreach (XmlElement fld in grp.GetElementsByTagName("FLD"))
                {
                    group.AddFields(fld.GetAttribute("NAME"));
                }
                description.AddGroup(group.Code, group);
            }
            // Parsing runs outside the lock; only the store into the shared dictionary is locked.
            lock (_Descriptions)
            {
                // The indexer replaces an existing entry with the same name instead of throwing on
                // a duplicate key.
                _Descriptions[name] = description;
            }
        }

        /// <summary>
        /// The entry groups (codes starting with E) of a loaded description, in description order.
        /// </summary>
        public static List<WebServiceDescriptionGroup> getWebServiceDescriptionEntryGroups(string name)
        {
            lock (_Descriptions)
            {
                // An unknown name throws KeyNotFoundException. For groups E1, S1 and E2, only E1
                // and E2 are kept.
                return _Descriptions[name].Groups.Values.Where(g => g.Code.StartsWith("E")).ToList();
            }
        }

        public static void ClearWebServiceDescriptions()
        {
            lock (_Descriptions)
            {
                _Descriptions.Clear();
            }
        }
    }
}
