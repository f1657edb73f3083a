/*
 * Parses a command-line style array into public settings for the web service connection and
 * tracing, starting from the defaults below. Arguments are read in pairs: a token starting with a
 * dash selects the setting, and the next token without a dash sets it. toStringDescr renders the
 * settings one bracketed line each.
 */
using System;
using System.Text;

namespace com.jallarel.dotnet.stockrf.xamarin.android.webservices
{
  /// <summary>
  /// Classe CArguments.
  /// Contient la gestion des arguments de la ligne de commande.
  /// </summary>
  public class CArguments
  {
    public bool pViewActivityOn = false;
    public bool pViewSoapOn = false;
    public bool pTraceOn = false;
    public string pWsvcHost = "localhost";
    public string pWsvcPath = "adxwsvc";
    public string pWsvcLang = "FRA";
    public string pWsvcUser = "ADMIN";
    /// <summary>
    /// Empty by default; "-wsvcpass none" also leaves it empty.
    /// </summary>
    public string pWsvcPass = "";
    public string pWsvcAlias = "X3";
    public string pWsvcConfig = "adxwss.trace.on=on&amp;adxwss.trace.size=16384&amp;adonix.trace.on=on&amp;adonix.trace.level=3&amp;adonix.trace.size=8&amp;adxwss.optreturn=XML&amp;adxwss.beautify=true";
    public string pTraceHost = "localhost";
    public int pTracePort = 1515;
    public int pTraceLevel = 9;

    /// <summary>
    /// Constructeur.
    /// </summary>
    public CArguments( string[] aArguments )
    {
      initTesterArguments( aArguments );
    }

    /// <summary>
    /// A value with no pending flag, or after an unknown flag, is ignored, and a flag followed
    /// directly by another flag is dropped. Flag names match case-sensitively. Example:
    /// {"-wsvchost", "srv", "x", "-traceport", "-1"} sets pWsvcHost to "srv", ignores "x", and
    /// takes "-1" as a flag, so pTracePort stays 1515.
    /// </summary>
    private void initTesterArguments( string[] aArguments )
    {
      int pLen = aArguments.Length;
      string pIndicArg = null;
      for( int i = 0; i < pLen; i++ )
      {
        string pArg = aArguments[i];
        if( pArg.StartsWith("-") )
        {
          pIndicArg = pArg;
        }
        else
        {
          if( "-wsvchost".Equals(pIndicArg) )
          {
            pWsvcHost = pArg;
          }
          else if( "-wsvcpath".Equals(pIndicArg) )
          {
            pWsvcPath = pArg;
          }
          else if( "-wsvclang".Equals(pIndicArg) )
          {
            pWsvcLang = pArg;
          }
          else if( "-wsvcuser".Equals(pIndicArg) )
          {
            pWsvcUser = pArg;
          }
          else if( "-wsvcpass".Equals(pIndicArg) )
          {
            if( "none".Equals(pArg) ) pArg = "";
            pWsvcPass = pArg;
          }
          else if( "-wsvcalias".Equals(pIndicArg) )
          {
            pWsvcAlias = pArg;
          }
          else if( "-wsvcconfig".Equals(pIndicArg) )
          {
            pWsvcConfig = pArg;
          }
          else if( "-viewactivityon".Equals(pIndicArg) )
          {
            // Any value other than exactly "on" sets the flag to false; "ON" gives false too.
            pViewActivityOn = "on".Equals( pArg );
          }
          else if( "-viewsoapon".Equals(pIndicArg) )
          {
            pViewSoapOn = "on".Equals( pArg );
          }
          else if( "-traceon".Equals(pIndicArg) )
          {
            pTraceOn = "on".Equals( pArg );
          }
          else if( "-tracehost".Equals(pIndicArg) )
          {
            pTraceHost = pArg;
          }
          else if( "-traceport".Equals(pIndicArg) )
          {
            // int.Parse throws on a non-numeric value, so the constructor fails; the same holds
            // for -tracelevel.
            pTracePort = int.Parse( pArg );
          }
          else if( "-tracelevel".Equals(pIndicArg) )
          {
            pTraceLevel = int.Parse( pArg );
          }

          // Clearing the flag lets each flag take only one value; a second value after it is
          // ignored.
          pIndicArg = null;
        }
      }
    }

    /// <summary>
    /// Covers every setting except the two view flags; the last line has no trailing newline.
    /// </summary>
    public string toStringDescr()
    {
      StringBuilder sb = new StringBuilder();

      sb
        .Append("WsvcHost=[").Append(pWsvcHost).Append(']').Append('\n')
        .Append("WsvcPath=[").Append(pWsvcPath).Append(']').Append('\n')
        .Append("WsvcLang=[").Append(pWsvcLang).Append(']').Append('\n')
        .Append("WsvcUser=[").Append(pWsvcUser).Append(']').Append('\n')
        .Append("WsvcPass=[").Append(pWsvcPass).Append(']').Append('\n')
        .Append("WsvcAlias=[").Append(pWsvcAlias).Append(']').Append('\n')
        .Append("WsvcConfig=[").Append(pWsvcConfig).Append(']').Append('\n')
        .Append("TraceOn=[").Append(pTraceOn).Append(']').Append('\n')
        .Append("TraceHost=[").Append(pTraceHost).Append(']').Append('\n')
        .Append("TracePort=[").Append(pTracePort).Append(']').Append('\n')
        .Append("TraceLevel=[").Append(pTraceLevel).Append(']')
        ;

      return sb.ToString();
    }
  }
}
