/*
 * Base for trace output: subclasses supply writeLine, and the base formats text before handing it
 * over. Text is split on newlines, indented two spaces per open step, and wrapped to the line
 * width. Steps nest through a stack, pushed by traceBeginStep and popped by traceEndStep, and one
 * static instance can be shared through the set and get accessors.
 */
using System;

namespace com.jallarel.dotnet.stockrf.xamarin.android.webservices.lib
{
	/// <summary>
	/// Classe CActivityViewer.
	/// Affichage des traces d'activité.
	/// </summary>
	public abstract class CActivityViewer
	{
    public static void setPostFormActivityViewer( CActivityViewer aActivityViewer )
    { 
      sPostActivityViewer = aActivityViewer;
    }
    
    public static CActivityViewer getPostFormActivityViewer()
    { 
      return sPostActivityViewer;
    }   

    public void	setSizeLine( int aSizeLine )
    { 
      pSizeLine = aSizeLine;
    }
    
    public void traceWriteDescr( string aId, string aValue, string aValueB )
    {
      this.traceWriteDescr( aId, aValue + @" | " + aValueB );
    }

    public void traceWriteDescr( string aId, string aValue )
    {
      this.traceWrite( aId + "=[" + aValue + "]" );
    }
    
    public void traceWrite( string aLine )
    {
    	// A "\r\n" break leaves a trailing carriage return on each piece.
    	string[] pLines = aLine.Split('\n');
    	int l = pLines.Length;
    	for (int i = 0; i < l; i++)
    	{
    		traceWriteLine( pLines[i] );
    	}
    }
    
    /// <summary>
    /// Example: width 100 with two open steps gives a four-space prefix and 96 characters per
    /// piece, so a 200-character line prints as pieces of 96, 96 and 8.
    /// </summary>
    public void traceWriteLine( string aLine )
    {
       string pPrefix = new string (' ', (pStackStepLine.Count*2)  );
       int pSizeMax = pSizeLine - pPrefix.Length;
       
       if( aLine.Length <= pSizeMax )
       {
          writeLine( pPrefix + aLine ); 
          return;  
       }
       
       int pEnd = aLine.Length;
       int pStart = 0;
       int pLen = 0;
       while( pStart < pEnd )
       {
          pLen = ((pEnd - pStart) > pSizeMax)?
                  pSizeMax
                  : pEnd - pStart;
          
          writeLine( pPrefix + aLine.Substring( pStart, pLen ) );
          pStart += pSizeMax;
       }
    }
    
    
    public void traceEndStep()
    {
      if( pStackStepLine.Count > 0)
      {
          string pId = (string)pStackStepLine.Pop();
          // Popped before End is written, so End gets the same indentation as its Begin; with no
          // open step nothing is written.
          traceWrite( @"End " + pId );
      }
    }
    
    
    public void traceBeginStep()
    {
      traceBeginStep( null );
    }
    
    public void traceBeginStep( string aLine )
    {
      if( aLine == null ) aLine = @"-";
      // Written before the push so Begin uses the outer indentation; a null label shows as a dash.
      traceWrite( @"Begin " + aLine );
      pStackStepLine.Push( aLine );
    }
    
    
	  public abstract void writeLine( string aLine );
	  
	  public abstract bool isTraceOn();
 	
	  private static int SIZEMAX_LINE = 100;
	  
	  
    private static CActivityViewer sPostActivityViewer = null;

	
  
  private int 	pSizeLine = SIZEMAX_LINE; 
  private System.Collections.Stack	pStackStepLine = new System.Collections.Stack();
  

  }// Fin de la classe
}
