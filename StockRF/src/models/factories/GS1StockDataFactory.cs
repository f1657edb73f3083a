using System;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    /// <summary>
    /// Replaceable factory for GS1StockData. The static New forwards to the current instance's
    /// virtual CreateNew, so a subclass installed through ChangeImplementation changes every later
    /// New() call.
    /// </summary>
    public class GS1StockDataFactory
    {
        private static GS1StockDataFactory m_CurrentFactory = new GS1StockDataFactory();

        /// <summary>
        /// Method to invoke in order to change de default implementation of the 
        /// <seealso cref="GS1StockDataFactory"/>
        /// </summary>
        /// <param name="pNewFactory">The new factory implementation to use.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Raised if the given parameter is null.
        /// </exception>
        public static void ChangeImplementation(GS1StockDataFactory pNewFactory)
        {
            // Null is refused, so m_CurrentFactory is never null when New runs.
            if (pNewFactory != null)
                m_CurrentFactory = pNewFactory;
            else
                throw new ArgumentNullException();
        }

        /// <summary>
        /// Factory method to create a new default instance of the <seealso cref="GS1StockData"/>
        /// </summary>
        /// <returns>An initialized instance of the <seealso cref="GS1StockData"/></returns>
        public static GS1StockData New()
        {
            return m_CurrentFactory.CreateNew();
        }

        #region Protected Virtual Methods

        /// <summary>
        /// Protected virtual factory method to create a new default instance 
        /// of the <seealso cref="GS1StockData"/>
        /// </summary>
        /// <returns>An initialized instance of the <seealso cref="GS1StockData"/></returns>
        protected virtual GS1StockData CreateNew()
        {
            return new GS1StockData();
        }
        #endregion
    }
}
