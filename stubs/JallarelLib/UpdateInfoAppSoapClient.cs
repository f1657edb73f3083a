// Replacement of the app maker's update library (com.jallarel.dotnet.lib.update.deploy, not in the tree):
// the client of the update web service UpdateInfoApp.asmx, as a document/literal SOAP client.
using System.Threading.Tasks;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace com.jallarel.dotnet.lib.update.deploy
{
    [WebServiceBinding(Name = "UpdateInfoAppSoap", Namespace = Ns)]
    public class UpdateInfoAppSoapClient : SoapHttpClientProtocol
    {
        const string Ns = "http://jallarel.com/update/";

        public enum EndpointConfiguration { UpdateInfoAppSoap }

        public UpdateInfoAppSoapClient(EndpointConfiguration endpointConfiguration, string remoteAddress)
        {
            Url = remoteAddress;
        }

        [SoapDocumentMethod(Ns + "GetUpdateInfoByType", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetUpdateInfoByType(string type, string verticalName, string specificName, string folderName)
        {
            return (string)Invoke("GetUpdateInfoByType", new object[] { type, verticalName, specificName, folderName })[0];
        }

        public Task<GetUpdateInfoByTypeResponse> GetUpdateInfoByTypeAsync(string type, string verticalName, string specificName, string folderName)
        {
            return Task.Run(() => new GetUpdateInfoByTypeResponse { GetUpdateInfoByTypeResult = GetUpdateInfoByType(type, verticalName, specificName, folderName) });
        }
    }

    public class GetUpdateInfoByTypeResponse
    {
        public string GetUpdateInfoByTypeResult;
    }
}
