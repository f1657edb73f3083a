/*
 * Declares the seams the shared web-service code calls through: serializing parameters for a named
 * web service, deserializing a raw result, and initializing and executing SOAP calls.
 */
namespace com.jallarel.dotnet.stockrf.webservices.interfaces
{
    public interface ISubProgSimpleParamsParsingService
    {
        string Serialize(SubProgSimpleParams simpleParameter, string webServiceName);
    }

    public interface ISubProgSimpleResultParsingService
    {
        SubProgSimpleResult Deserialize(string subProgName, string rawResult);
    }

    /// <summary>
    /// The platform's SOAP manager, as the shared code calls it.
    /// </summary>
    public interface IManagerSoapServices
    {
        void Initialize(WebServiceAccess pWebServiceAcces);
        void Execute(WebService pWebService, int timeout = 20000, bool retry = false);
    }
}
