/*
 * Reads the app's configuration from an XML file and converts it into a Configuration. The file
 * name comes from the ConfigFile app setting. GetDocument tries the internal storage path first,
 * then the external one, and caches the parsed XDocument in Document so that later calls skip the
 * file reads. LoadConfiguration then reads web service accesses, languages, trace level, the two
 * display flags and the update server URL from elements found anywhere in the tree, and passes
 * them to ConfigurationFactory.New. Unreadable flag or update values fall back to defaults, while
 * a broken access or language element stops the load with a translated exception.
 */
using System;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Xamarin.Essentials;
using PCLAppConfig;

using com.jallarel.dotnet.stocksrf.logs;
using com.jallarel.dotnet.stocksrf.config.interfaces;
using com.jallarel.dotnet.stockrf.config;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.config.factories;
using com.jallarel.dotnet.stocksrf.translations;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.webservices;

namespace com.jallarel.dotnet.stocksrf.config.services
{
    public class ConfigurationLoaderByXml : IConfigurationLoader
    {
        protected ILogService _LogService;
        protected IFileAccessService _AccessFileService;

        protected const string ELEMENT_ACCESS = "access";
        protected const string ELEMENT_DEBUG = "debug";
        protected const string ELEMENT_LANGUAGE = "language";
        protected const string ELEMENT_UPDATE = "update";

        /// <summary>
        /// Stays null until a file has been parsed; once set, it is never re-read, so changes to
        /// the file made later are not seen by the same loader instance.
        /// </summary>
        public XDocument Document { get; protected set; } = null;

        public ConfigurationLoaderByXml( ILogService logService, IFileAccessService accessFileService )
        {
            _LogService = logService;
            _AccessFileService = accessFileService;
        }

        public virtual bool IsConfigurationExists()
        {
            // Calling this also loads and caches the document as a side effect, and
            // LoadConfiguration then reuses that cached document.
            return GetDocument() != null;
        }

        public virtual Configuration LoadConfiguration()
        {
            _LogService.Info(Translator.Instance.Translate("LoadingConfigFromConfigFile"));

            // The return value is ignored here; if no file was found, Document stays null and the
            // first GetXElements call throws, which GetAccesses rethrows with the
            // MissingConfigurationAttribute message.
            GetDocument();

            return ConfigurationFactory.New(
                GetAccesses(),
                GetLanguages(),
                GetTraceLevel(),
                GetPasswordCheckDisplayed(),
                GetPrintButtonDisplayed(),
                GetUpdateServer()
            );
        }

        protected virtual string GetInternalPath()
        {
            return _AccessFileService.GetInternalPath();
        }

        protected virtual string GetExternalPath()
        {
            return _AccessFileService.GetExternalPath();
        }

        protected virtual string GetConfigFileName()
        {
            return ConfigurationManager.AppSettings["ConfigFile"];
        }

        protected virtual XDocument GetDocument()
        {
            try
            {
                // Internal storage takes precedence; the external path is read only when the
                // internal read left Document null, for example when the file is missing or empty.
                if (Document == null)
                {
                    SetDocumentFromInternalFile();
                }

                if (Document == null)
                {
                    SetDocumentFromExternalFile();
                }

                if (Document == null)
                {
                    _LogService.Error(Translator.Instance.Translate("ConfigFileNotFound"));
                }
            }
            catch (Exception)
            {
                // Any read or parse failure in either file ends here and discards the document, so
                // the caller gets the same null as for a missing file, with a different log
                // message.
                _LogService.Error(Translator.Instance.Translate("IncorrectConfigFile"));
                Document = null;
            }

            return Document;
        }

        protected virtual void SetDocumentFromExternalFile()
        {
            _LogService.Info(Translator.Instance.Translate("ExternalFileSearch"));

            var xmlContent = _AccessFileService.ReadFile(GetExternalPath(), GetConfigFileName());

            SetDocument(xmlContent);
        }

        protected virtual void SetDocumentFromInternalFile()
        {
            _LogService.Info(Translator.Instance.Translate("InternalFileSearch"));

            var xmlContent = _AccessFileService.ReadFile(GetInternalPath(), GetConfigFileName());

            SetDocument(xmlContent);
        }
        
        protected virtual void SetDocument(string xmlContent)
        {
            // A null or empty read leaves Document unchanged, which is how GetDocument knows to
            // try the next location; text that is not valid XML makes Parse throw.
            if(!string.IsNullOrEmpty(xmlContent))
                Document = XDocument.Parse(xmlContent);
        }

        protected virtual ICollection<WebServiceAccess> GetAccesses()
        {
            ICollection<WebServiceAccess> result = new Collection<WebServiceAccess>();
            
            try
            {
                // Descendants matches the element name at any depth, so every access element in
                // the file is collected, in document order.
                foreach (XElement elementAccess in GetXElements(ELEMENT_ACCESS))
                {
                    if (elementAccess == null)
                        continue;

                    WebServiceAccess access = GetWebServiceAccessFromXElement(elementAccess);
                    
                    if (access != null)
                        result.Add(access);
                }
            }
            catch ( Exception e )
            {
                // A missing url or alias attribute throws in GetWebServiceAccessFromXElement and
                // is rethrown here with a translated message, keeping the original as the inner
                // exception.
                throw new Exception( Translator.Instance.Translate("MissingConfigurationAttribute"), e );
            }

            return result;
        }

        protected virtual ICollection<LanguageConfig> GetLanguages()
        {
            ICollection<LanguageConfig> result = new Collection<LanguageConfig>();
            
            try
            {
                foreach (XElement elementLanguage in GetXElements(ELEMENT_LANGUAGE))
                {
                    if (elementLanguage == null)
                        continue;

                    var language = GetLanguageConfigFromXElement(elementLanguage);

                    // Languages that LanguageManager does not support are dropped without any
                    // error or log.
                    if (language != null && LanguageManager.IsLanguageSupported(language))
                        result.Add(language);
                }


                // When no usable language remains, including when the file has no language element
                // at all, "fr-FR" is added as the only language.
                if (result.Count.Equals(0))
                {
                    result.Add(new LanguageConfig("fr-FR"));
                }
            }
            catch ( ArgumentException e )
            {
                // ArgumentException must be caught before the general Exception handler, because
                // C# rejects a more specific catch placed after a general one; it gets its own
                // message.
                throw new Exception(Translator.Instance.Translate("LanguageNotSupportedByTheOS"), e);
            }
            catch ( Exception e )
            {
                throw new Exception(Translator.Instance.Translate("MissingLanguageAttribute"), e);
            }

            return result;
        }

        protected virtual string GetUpdateServer()
        {
            var strRes = string.Empty;

            try
            {
                // The first update element that has a url attribute wins, and later ones are
                // ignored; if none has one, the result stays an empty string.
                foreach (XElement elementUpdate in GetXElements(ELEMENT_UPDATE))
                {
                    if (elementUpdate == null)
                        continue;

                    var attUrl = elementUpdate.Attribute("url");

                    if (attUrl != null)
                    {
                        strRes = attUrl.Value;
                        break;
                    }
                }
            }
            catch (Exception)
            {
                strRes = string.Empty;
            }

            return strRes;
        }

        protected virtual bool GetPasswordCheckDisplayed()
        {
            var bRes = false;

            try
            {
                // Unlike GetUpdateServer, this loop does not break, so with several debug elements
                // the last one carrying the attribute decides; only the exact lowercase text
                // "true" gives true, while "True" or "1" give false.
                foreach (XElement elementUpdate in GetXElements(ELEMENT_DEBUG))
                {
                    if (elementUpdate == null)
                        continue;

                    var attPasswordCheckDisplayed = elementUpdate.Attribute("passwordCheckDisplayed");

                    if (attPasswordCheckDisplayed != null)
                    {
                        bRes = attPasswordCheckDisplayed.Value.Equals("true");
                    }
                }
            }
            catch (Exception)
            {
                bRes = false;
            }

            return bRes;
        }

        protected virtual bool GetPrintButtonDisplayed()
        {
            var bRes = false;

            try
            {
                // Same rules as GetPasswordCheckDisplayed, reading printButtonDisplayed instead:
                // the last matching debug element wins, and only the exact text "true" counts.
                foreach (XElement elementUpdate in GetXElements(ELEMENT_DEBUG))
                {
                    if (elementUpdate == null)
                        continue;

                    var attPrintButtonDisplayed = elementUpdate.Attribute("printButtonDisplayed");

                    if (attPrintButtonDisplayed != null)
                    {
                        bRes = attPrintButtonDisplayed.Value.Equals("true");
                    }
                }
            }
            catch (Exception)
            {
                bRes = false;
            }

            return bRes;
        }

        /// <summary>
        /// The first debug element with a traceLevel attribute wins, and its text is returned as
        /// written, without checking it against the known levels. An exception here is not caught
        /// and goes straight to the caller of LoadConfiguration.
        /// </summary>
        protected virtual string GetTraceLevel()
        {
            var Result = string.Empty;
            
            foreach (XElement element in GetXElements(ELEMENT_DEBUG))
            {
                if (element == null)
                    continue;

                var traceLevel = element.Attribute("traceLevel");

                if (traceLevel != null)
                {
                    Result = traceLevel.Value;
                    break;
                }
            }

            return Result;
        }

        /// <summary>
        /// Requires Document to be non-null; the getters above rely on LoadConfiguration having
        /// called GetDocument first.
        /// </summary>
        protected virtual IEnumerable<XElement> GetXElements( string pKey )
        {
            return Document.Descendants(pKey);
        }

        protected virtual WebServiceAccess GetWebServiceAccessFromXElement( XElement element )
        {
            // Both attributes are required: a missing one makes Attribute return null, and reading
            // .Value then throws.
            var url = element.Attribute("url").Value;
            var alias = element.Attribute("alias").Value;

            return new WebServiceAccess(url, alias);
        }

        protected virtual LanguageConfig GetLanguageConfigFromXElement(XElement element)
        {
            // A missing lan attribute throws in the same way, and GetLanguages reports it with the
            // MissingLanguageAttribute message.
            var lan = element.Attribute("lan").Value;

            return new LanguageConfig(lan);
        }
    }

}
