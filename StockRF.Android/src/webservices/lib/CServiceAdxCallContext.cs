using com.jallarel.dotnet.stockrf.xamarin.android.wsvcandroid;

namespace com.jallarel.dotnet.stockrf.xamarin.android.webservices.lib
{
	/// <summary>
	/// Holds the call context (language, pool alias, pool id, request configuration) sent with every call.
	/// </summary>
	public class CServiceAdxCallContext
	{
		private CAdxCallContext pAdxCallContext;

		public static CServiceAdxCallContext buildAdxCallContext(string pLanguage, string pAlias, string pPoolId, string pError)
		{
			CServiceAdxCallContext vCtx = new CServiceAdxCallContext();
			vCtx.pAdxCallContext = new CAdxCallContext { codeLang = pLanguage, poolAlias = pAlias, poolId = pPoolId, requestConfig = pError };
			return vCtx;
		}

		public CAdxCallContext getAdxCallContext()
		{
			return pAdxCallContext;
		}
	}
}
