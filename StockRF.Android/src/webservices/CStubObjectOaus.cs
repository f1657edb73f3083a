using com.jallarel.dotnet.stockrf.xamarin.android.webservices.lib;

namespace com.jallarel.dotnet.stockrf.xamarin.android.webservices
{
  /// <summary>
  /// Classe exemple pour illustrer l'exécution d'une requête Oaus
  /// </summary>
  public class CStubObjectOaus
  {
    private CServiceAdxObject pServiceAdxObject;

    /// <summary>
    /// Constructeur
    /// </summary>
    /// <param name="aUrl">URL du serveur SOAP Accès aux données des dossiers.
    /// Exemple : http://{localhost}/adxwsvc/soap/CAdxWebService.CAdxWebServiceXmlCCService/{$pool}/{$lang}/QLFWSSLP
    /// localhost : indique le serveur où le serveur Sage ERP X3 est installé ;
    /// $pool : Groupe de connexion au serveur SOAP ;
    /// $lang : code langue utilisé pour identifier les métadonnées affichées dans l'interface SOAP</param>
    /// <param name="aCtx">vous devez passer un contexte de connexion</param>
    /// <param name="aObjectId">il s'agit du nom de l'Objet Oaus UFUTI</param>
    public CStubObjectOaus( string aUrl, CServiceAdxCallContext aCtx, string aObjectId )
    {
      string pUrl = aUrl + CServiceAdxObject.URL_SUBPATH;
      pServiceAdxObject = new CServiceAdxObject( null, aObjectId, pUrl, aCtx );
      // Timeout in milliseconds: 300000 ms is 5 minutes.
      pServiceAdxObject.Timeout = 300000;
    }

    /// <summary>
    /// execute une requete sur l'oaus
    /// </summary>
    /// <param name="aUserId">Identifiant de l'OAUS UFUTI</param>
    /// <returns>contenu du résultat</returns>
    public CServiceAdxResult readUser( string aUserId )
    {
      // Single key numbered "1" holding the user id; read, modify and delete share this pattern.
      CServiceAdxKeys pKeys = new CServiceAdxKeys( 1 );
      pKeys.set( 0, "1", aUserId );

      return pServiceAdxObject.execRead( pKeys );
    }

    /// <summary>
    /// execute une requete sur l'oaus
    /// </summary>
    /// <param name="aUserId">Identifiant de l'OAUS UFUTI</param>
    /// <returns>contenu du résultat</returns>
    public CServiceAdxResult actionTestOnUser( string aUserId )
    {
      CServiceAdxKeys pKeys = new CServiceAdxKeys( 1 );
      pKeys.set( 0, "1", aUserId );

      // The action code is the single character 167.
      string pAction = new string( new char[] { (char)167 } );

      return pServiceAdxObject.execActionObject( pAction, pKeys );
    }

    /// <summary>
    /// execute une requete sur l'oaus
    /// </summary>
    /// <param name="aDataXml">Données XML de l'OAUS UFUTI</param>
    /// <returns>contenu du résultat</returns>
    public CServiceAdxResult saveUser( string aDataXml )
    {
      return pServiceAdxObject.execSave( aDataXml );
    }

    /// <summary>
    /// execute une action sur un oaus
    /// </summary>
    /// <param name="aDataXml">Données XML de l'OAUS UFUTI</param>
    /// <returns>contenu du résultat</returns>
    public CServiceAdxResult actionTestOnUserWithData( string aDataXml )
    {
      // Same one-character action code as actionTestOnUser, but with XML data instead of keys.
      string pAction = new string( new char[] { (char)167 } );
      return pServiceAdxObject.execActionObject( pAction, aDataXml );
    }

    /// <summary>
    /// execute une requete sur l'oaus
    /// </summary>
    /// <param name="aUserId">Identifiant de l'OAUS USER</param>
    /// <returns>contenu du résultat</returns>
    public CServiceAdxResult modifyUser( string aUserId, string aDataXml )
    {
      CServiceAdxKeys pKeys = new CServiceAdxKeys( 1 );
      pKeys.set( 0, "1", aUserId );
      return pServiceAdxObject.execModify( pKeys, aDataXml );
    }

    /// <summary>
    /// execute une requete sur l'oaus
    /// </summary>
    /// <param name="aUserId">Identifiant de l'OAUS USER</param>
    /// <returns>contenu du résultat</returns>
    public CServiceAdxResult deleteUser( string aUserId )
    {
      CServiceAdxKeys pKeys = new CServiceAdxKeys( 1 );
      pKeys.set( 0, "1", aUserId );

      return pServiceAdxObject.execDelete( pKeys );
    }

    /// <summary>
    /// execute une requete sur l'oaus
    /// </summary>
    /// <returns>contenu du résultat</returns>
    public CServiceAdxResult getDescription()
    {
      return pServiceAdxObject.execGetDescription();
    }
  }
}
