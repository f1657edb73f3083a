using System;


namespace com.jallarel.dotnet.stockrf.xamarin.android.webservices.lib
{
	/// <summary>
	/// Classe CActivityViewerConsole.
	/// Affichage des traces console.
	/// </summary>
	public class CActivityViewerConsole : CActivityViewer
	{

		public CActivityViewerConsole() 
		{ 
		}
		
		public override
		void writeLine( string aLine )
		{
		  
		   System.Console.WriteLine( aLine ); 
		    
		} 
  
		public override
		bool isTraceOn()
		{ 
		  // Console tracing is always reported as on.
		  return true;
		}


   
	}// Fin de la classe
}
