/*
 * Each proxy method packs its arguments into an object array and passes it, with the operation
 * name, to SoapHttpClientProtocol.Invoke, then casts the first returned element to CAdxResultXml.
 * Every call carries a CAdxCallContext. The result brings back server messages, an XML payload and
 * an integer status.
 */
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace com.jallarel.dotnet.stockrf.xamarin.android.wsvcandroid
{
    /// <summary>
    /// SOAP proxy (RPC/encoded) of the server's CAdxWebServiceXmlCC service: only the calls the app makes.
    /// </summary>
    [WebServiceBinding(Name = "CAdxWebServiceXmlCC", Namespace = "http://www.adonix.com/WSS")]
    public class CAdxWebServiceXmlCCService : SoapHttpClientProtocol
    {
        /// <summary>
        /// The empty first argument sends an empty SOAPAction.
        /// </summary>
        [SoapRpcMethod("", RequestNamespace = "http://www.adonix.com/WSS", ResponseNamespace = "http://www.adonix.com/WSS")]
        [return: SoapElement("runReturn")]
        public CAdxResultXml run(CAdxCallContext callContext, string publicName, string inputXml)
        {
            // The array must follow the method's parameter order, because Invoke maps values to
            // parameters by position.
            return (CAdxResultXml)Invoke("run", new object[] { callContext, publicName, inputXml })[0];
        }

        [SoapRpcMethod("", RequestNamespace = "http://www.adonix.com/WSS", ResponseNamespace = "http://www.adonix.com/WSS")]
        [return: SoapElement("getDescriptionReturn")]
        public CAdxResultXml getDescription(CAdxCallContext callContext, string publicName)
        {
            return (CAdxResultXml)Invoke("getDescription", new object[] { callContext, publicName })[0];
        }
    }

    /// <summary>
    /// Public fields are serialized by name under the service namespace, so renaming one changes
    /// what goes over the wire.
    /// </summary>
    [SoapType(Namespace = "http://www.adonix.com/WSS")]
    public class CAdxCallContext
    {
        public string codeLang;
        public string poolAlias;
        public string poolId;
        public string requestConfig;
    }

    [SoapType(Namespace = "http://www.adonix.com/WSS")]
    public class CAdxResultXml
    {
        public CAdxMessage[] messages;
        public string resultXml;
        public int status;
        public CAdxTechnicalInfos technicalInfos;
    }

    [SoapType(Namespace = "http://www.adonix.com/WSS")]
    public class CAdxMessage
    {
        public string message;
        public string type;
    }

    /// <summary>
    /// Declares no fields, so no technical detail of a response is mapped into it.
    /// </summary>
    [SoapType(Namespace = "http://www.adonix.com/WSS")]
    public class CAdxTechnicalInfos
    {
    }
}
