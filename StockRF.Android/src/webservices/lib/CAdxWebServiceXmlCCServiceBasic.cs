/*
 * Web service client that adds an Authorization header to each request it creates: Basic from its
 * network credentials when BasicAuth is set, else Bearer from AccessToken.
 */
using System;
using System.Text;
using System.Net;
using com.jallarel.dotnet.stockrf.xamarin.android.wsvcandroid;

namespace com.jallarel.dotnet.stockrf.xamarin.android.webservices.lib
{
  public class CAdxWebServiceXmlCCServiceBasic : CAdxWebServiceXmlCCService
  {
    bool _basicAuth;
    public bool BasicAuth
    {
      get { return _basicAuth; }
      set { _basicAuth = value; }
    }

    string _accessToken = "";
    public string AccessToken
    {
      get { return _accessToken; }
      set { _accessToken = value; }
    }

    protected override WebRequest GetWebRequest(Uri uri)
    {
      HttpWebRequest request = (HttpWebRequest)base.GetWebRequest(uri);

      NetworkCredential credentials = this.Credentials as NetworkCredential;
      if (BasicAuth)
      {
        if (credentials != null)
        {
          string domain = (credentials.Domain != null && credentials.Domain.Length > 0) ? credentials.Domain + "\\" : string.Empty;
          string authInfo = domain + credentials.UserName + ":" + credentials.Password;
          authInfo = Convert.ToBase64String(Encoding.Default.GetBytes(authInfo));
          request.Headers["Authorization"] = "Basic " + authInfo;
        }
      }
      else
      {
        request.Headers["Authorization"] = "Bearer " + AccessToken;
      }

      return request;
    }
  }
}
