/*
 * SOAP client for one server-side subprogram, identified by the id given at construction. The
 * constructor sets URL, basic authentication, credentials, UTF-8 encoding and optional tracing.
 * execRun and execGetDescription then call the inherited run and getDescription with the shared
 * call context and wrap the raw result in CServiceAdxResult.
 */
using System.Text;
using System.Web.Services;
using com.jallarel.dotnet.stockrf.xamarin.android.wsvcandroid;
using System.Net;

namespace com.jallarel.dotnet.stockrf.xamarin.android.webservices.lib
{
	[WebServiceBinding(Name = "CServiceAdxSubProgram", Namespace = "http://www.adonix.com/WSS")]
	public class CServiceAdxSubProgram : CAdxWebServiceXmlCCServiceBasic
	{
		/// <summary>
		/// Path appended to the server host to form the endpoint URL.
		/// </summary>
		public static string URL_SUBPATH = "/soap-generic/syracuse/collaboration/syracuse/CAdxWebServiceXmlCC";


		private bool pActivityViewerOn;
		private CActivityViewer pActivityViewer;
		private string pSpgmId;
		public CServiceAdxCallContext pServiceAdxCallContext;

		public CServiceAdxSubProgram(CActivityViewer aActivityViewer, string aSpgmId, string aUrl, CServiceAdxCallContext aCtx, NetworkCredential aCredential)
		{
			Url = aUrl;
			BasicAuth = true;
			Credentials = aCredential;
			PreAuthenticate = true;
			// Tracing is decided once here: a null viewer, or one whose trace is off, disables
			// every trace call for this object's lifetime.
			pActivityViewerOn = aActivityViewer != null && aActivityViewer.isTraceOn();
			pActivityViewer = aActivityViewer;
			pSpgmId = aSpgmId;
			pServiceAdxCallContext = aCtx;
			// Uses the runtime type's full name, so a subclass would report its own name as the
			// user agent.
			UserAgent = this.GetType().FullName;
			RequestEncoding = Encoding.UTF8;
			if (pActivityViewerOn)
			{
				pActivityViewer.traceWrite("new CAdxSubProgram ok");
			}
		}

		/// <summary>
		/// Private method to standardize proper CAdxCallContext implementation
		/// </summary>
		/// <returns></returns>
		private CAdxCallContext getAdxCallContext()
		{
			// The context is fetched from the wrapper on every call rather than cached here.
			return pServiceAdxCallContext.getAdxCallContext();
		}

		/// <summary>
		/// Execute on server the subprogram requested with the necessary context and data call
		/// </summary>
		/// <param name="aDataXml"></param>
		/// <returns></returns>
		public CServiceAdxResult execRun(string aDataXml)
		{
			if (pActivityViewerOn)
			{
				pActivityViewer.traceBeginStep("execSpgm");
			}
			CAdxCallContext vCtx = getAdxCallContext();
			// The subprogram id fixed at construction selects which server program runs with the
			// given XML data.
			CAdxResultXml vResult = run(vCtx, pSpgmId, aDataXml);
			if (pActivityViewerOn)
			{
				pActivityViewer.traceEndStep();
			}
			return new CServiceAdxResult(vResult);
		}

		/// <summary>
		/// Get from the WS the XML description of the subprogram
		/// </summary>
		/// <returns></returns>
		public CServiceAdxResult execGetDescription()
		{
			if (pActivityViewerOn)
			{
				pActivityViewer.traceBeginStep("getDescription");
			}
			CAdxResultXml vResult = getDescription(getAdxCallContext(), pSpgmId);
			if (pActivityViewerOn)
			{
				pActivityViewer.traceEndStep();
			}
			return new CServiceAdxResult(vResult);
		}

		/// <summary>
		/// Diagnostic text; hasCtx shows only whether a context was supplied, not its contents.
		/// </summary>
		public override string ToString()
        {
			StringBuilder _SB = new StringBuilder();
			_SB.Append("Spgm=[").Append(pSpgmId).Append(']');
			_SB.Append('\n');
			_SB.Append("url=[").Append(Url).Append(']');
			_SB.Append('\n');
			_SB.Append("hasCtx=[").Append(pServiceAdxCallContext != null).Append(']');
			return _SB.ToString();
        }

	}
}
