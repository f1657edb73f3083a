using System;
using System.Collections.Generic;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    /// <summary>
    ///     Factory class for GS1Barcode
    /// </summary>
    public class GS1BarcodeFactory
    {
        #region Attributes
        /// <summary>
        /// This is the process-wide current factory, created at type initialization. It is replaced
        /// only through ChangeImplementation, which refuses null.
        /// </summary>
        private static GS1BarcodeFactory m_CurrentFactory = new GS1BarcodeFactory();

        #endregion

        #region Public Methods
        /// <summary>
        /// Method to invoke in order to change de default implementation of the 
        /// <seealso cref="GS1BarcodeFactory"/>
        /// </summary>
        /// <param name="pNewFactory">The new factory implementation to use.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Raised if the given parameter is null.
        /// </exception>
        public static void ChangeImplementation(GS1BarcodeFactory pNewFactory)
        {
            if (pNewFactory != null)
                m_CurrentFactory = pNewFactory;
            else
                throw new ArgumentNullException();
        }

        /// <summary>
        /// Factory method to create a new default instance of the <seealso cref="GS1Barcode"/>
        /// </summary>
        /// <returns>An initialized instance of the <seealso cref="GS1Barcode"/></returns>
        public static GS1Barcode New()
        {
            // Once a subclass is installed, its CreateNew() override decides what every caller
            // gets from this method.
            return m_CurrentFactory.CreateNew();
        }

        /// <summary>
        /// Factory method to create a new instance of the <seealso cref="GS1Barcode"/>
        /// from a collection of <seealso cref="GS1Identifier"/> objects.
        /// </summary>
        /// <param name="identifiers">The collection of GS1 identifiers</param>
        /// <returns>An initialized GS1Barcode instance</returns>
        public static GS1Barcode New(IEnumerable<GS1Identifier> identifiers)
        {
            // The collection is handed over as it is, and this method does not enumerate it. How a
            // null, empty or duplicate-laden collection is handled is up to the GS1Barcode
            // constructor.
            return m_CurrentFactory.CreateNew(identifiers);
        }
        #endregion

        #region Protected Virtual Methods

        /// <summary>
        /// Protected virtual factory method to create a new default instance 
        /// of the <seealso cref="GS1Barcode"/>
        /// </summary>
        /// <returns>An initialized instance of the <seealso cref="GS1Barcode"/></returns>
        protected virtual GS1Barcode CreateNew()
        {
            return new GS1Barcode();
        }

        /// <summary>
        /// Protected virtual factory method to create a new instance of the 
        /// <seealso cref="GS1Barcode"/> from a collection of <seealso cref="GS1Identifier"/> objects.
        /// </summary>
        /// <param name="identifiers">The collection of GS1 identifiers</param>
        /// <returns>An initialized GS1Barcode instance</returns>
        protected virtual GS1Barcode CreateNew(IEnumerable<GS1Identifier> identifiers)
        {
            return new GS1Barcode(identifiers);
        }
        #endregion

    } //-- End Of GS1BarcodeFactory Class

} //-- End Of Namespace
