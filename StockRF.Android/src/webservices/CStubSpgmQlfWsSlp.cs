using System;
using System.Net;
using com.jallarel.dotnet.stockrf.xamarin.android.webservices.lib;

namespace com.jallarel.dotnet.stockrf.xamarin.android.webservices
{
  /// <summary>
  /// Classe exemple pour illustrer l'exécution d'une requête SPGM
  /// </summary>
  public class CStubSpgmQlfWsSlp
  {
    private CServiceAdxSubProgram pServiceAdxSubProgram;

    private string QLFWSSLP_DATA_FORMAT =
        "<PARAM>" +
        "<FLD C_FRA=\"\" LEN=\"250\" MOD=\"Input\" NAME=\"WSTRING\" PAR=\"Adr\" TYP=\"Char\" ></FLD>" +
        "<FLD C_FRA=\"\" LEN=\"250\" MOD=\"Input\" NAME=\"WNUM\" PAR=\"Value\" TYP=\"Char\" >8</FLD>" +
        "</PARAM>"
        ;

    /// <summary>
    /// Constructeur
    /// </summary>
    /// <param name="aUrl">URL du serveur SOAP Accès aux données des dossiers.
    /// Exemple : http://{localhost}/adxwsvc/soap/CAdxWebService.CAdxWebServiceXmlCCService/{$pool}/{$lang}/QLFWSSLP
    /// localhost : indique le serveur où le serveur Sage ERP X3 est installé ;
    /// $pool : Groupe de connexion au serveur SOAP ;
    /// $lang : code langue utilisé pour identifier les métadonnées affichées dans l'interface SOAP</param>
    /// <param name="aCtx">vous devez passer un contexte de connexion</param>
    /// <param name="aProgrammeName">il s'agit du nom du sous-programme</param>
    /// <param name="aInputXML">données XML d'entrée du sous-programme</param>
    public CStubSpgmQlfWsSlp( string aUrl, CServiceAdxCallContext aCtx, string aProgrammeName, string aInputXML )
    {
      // The caller's XML replaces the default template; it is then used as a format string in
      // sleep.
      QLFWSSLP_DATA_FORMAT = aInputXML;
      string pUrl = aUrl + CServiceAdxSubProgram.URL_SUBPATH;
      // Empty credentials are passed to the sub-program service.
      NetworkCredential pCredential = new NetworkCredential( "", "" );
      pServiceAdxSubProgram = new CServiceAdxSubProgram( null, aProgrammeName, pUrl, aCtx, pCredential );
    }

    /// <summary>
    /// execute une requete spgm
    /// </summary>
    /// <returns>contenu du résultat</returns>
    public CServiceAdxResult sleep( int aNbSec )
    {
      // The template's {0} is filled with the seconds; literal braces in the caller's XML make
      // string.Format throw.
      string pData = string.Format( QLFWSSLP_DATA_FORMAT, aNbSec.ToString() );
      // 300000 ms is 5 minutes, set before every run.
      pServiceAdxSubProgram.Timeout = 300000;
      return pServiceAdxSubProgram.execRun( pData );
    }

    /// <summary>
    /// execute une requete spgm
    /// </summary>
    /// <returns>contenu du résultat</returns>
    public CServiceAdxResult getDescription()
    {
      return pServiceAdxSubProgram.execGetDescription();
    }

  }// Fin de la classe
}
