using com.jallarel.dotnet.stockrf.xamarin.android.webservices.lib;

namespace com.jallarel.dotnet.stockrf.xamarin.android.webservices
{
  /// <summary>
  /// Exécution d'une requête de liste d'enregistrement sur l'Oaus USERS
  /// </summary>
  public class CStubListOaus
  {
    private CServiceAdxObjectList pServiceAdxObjectList;

    /// <summary>
    /// Constructeur
    /// </summary>
    /// <param name="aUrl">URL du serveur SOAP Accès aux données des dossiers.
    /// Exemple : http://{localhost}/adxwsvc/soap/CAdxWebService.CAdxWebServiceXmlCCService/{$pool}/{$lang}/QLFWSSLP
    /// localhost : indique le serveur où le serveur Sage ERP X3 est installé ;
    /// $pool : Groupe de connexion au serveur SOAP ;
    /// $lang : code langue utilisé pour identifier les métadonnées affichées dans l'interface SOAP</param>
    /// <param name="aCtx">vous devez passer un contexte de connexion</param>
    /// <param name="aObjectName">il s'agit du nom de l'Objet Oaus UFUTI</param>
    public CStubListOaus( string aUrl, CServiceAdxCallContext aCtx, string aObjectName )
    {
      // The object-list sub-path is appended to the base URL given by the caller.
      string pUrl = aUrl + CServiceAdxObjectList.URL_SUBPATH;
      pServiceAdxObjectList = new CServiceAdxObjectList( null, aObjectName, pUrl, aCtx );
    }

    /// <summary>
    /// execute une requete sur l'oaus
    /// </summary>
    /// <param name="aUserKey">Identifiant de l'OAUS USER</param>
    /// <returns>contenu du résultat</returns>
    public CServiceAdxResult getUsers( string aUserKey, int aListSize )
    {
      // Key count is zero here, yet index 0 is set; behaviour depends on CServiceAdxKeys.
      CServiceAdxKeys pKeys = new CServiceAdxKeys( 0 );
      pKeys.set( 0, "1", aUserKey );
      return pServiceAdxObjectList.execQuery( pKeys, aListSize );
    }

    /// <summary>
    /// execute une requete sur l'oaus
    /// </summary>
    /// <param name="aUserKey">Identifiant de l'OAUS USER</param>
    /// <returns>contenu du résultat</returns>
    public CServiceAdxResult getUsersColumnIndex( string aUserKey, int columnIndex, int aListSize )
    {
      // Earlier keys are sent empty; the last one carries the user key, numbered columnIndex and
      // stored at slot columnIndex - 1.
      CServiceAdxKeys pKeys = new CServiceAdxKeys( columnIndex );
      // With columnIndex 0 the loop does not run and no key is set.
      for( int i = 0; i < columnIndex; i++ )
      {
        if( i == columnIndex - 1 )
        {
          pKeys.set( i, columnIndex.ToString(), aUserKey );
        }
        else
        {
          pKeys.set( i, (i + 1).ToString(), "" );
        }
      }
      return pServiceAdxObjectList.execQuery( pKeys, aListSize );
    }

    /// <summary>
    /// execute une requete sur l'oaus
    /// </summary>
    /// <returns>contenu du résultat</returns>
    public CServiceAdxResult getDescription()
    {
      return pServiceAdxObjectList.execGetDescription();
    }
  }
}
