using System;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    /// <summary>
    ///     Factory class for GS1Identifier class.
    ///     Provide several static methods to create objects.
    /// </summary>
    public class GS1IdentifierFactory
    {        
        #region Attributes
        /// <summary>
        /// This is the shared current factory. Every static New goes through it, and
        /// ChangeImplementation swaps it for all later calls.
        /// </summary>
        private static GS1IdentifierFactory m_CurrentFactory = new GS1IdentifierFactory();
        #endregion

        #region General Public Methods
        /// <summary>
        /// Method to invoke in order to change de default implementation of the 
        /// <seealso cref="GS1IdentifierFactory"/>
        /// </summary>
        /// <param name="pNewFactory">The new factory implementation to use.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Raised if the given parameter is null.
        /// </exception>
        public static void ChangeImplementation(GS1IdentifierFactory pNewFactory)
        {
            // Null is refused, so the static New methods can call m_CurrentFactory without a
            // check.
            if (pNewFactory != null)
                m_CurrentFactory = pNewFactory;
            else
                throw new ArgumentNullException();
        }

        /// <summary>
        /// Method to create a new instance of <seealso cref="GS1Identifier"/> without
        /// the FieldName property set.
        /// </summary>
        /// <param name="type"><see cref="GS1IdentifierType"/>The type of the identifier</param>
        /// <param name="value">The identifier value </param>
        /// <returns>A new instance of GS1Identifier</returns>
        public static GS1Identifier New(GS1IdentifierType type, string value)
        {
            // Type and value are forwarded without any check. A null type or a value that does not
            // suit the type is not caught at this point.
            return m_CurrentFactory.CreateNew(type, value);
        }

        /// <summary>
        /// Method to create a new instance of GS1Identifier which the 
        /// FieldName property set.
        /// </summary>
        /// <param name="type"><see cref="GS1IdentifierType"/>The type of the identifier</param>
        /// <param name="value">The identifier value </param>
        /// <param name="fieldName">The name of the identifier</param>
        /// <returns>A new instance of GS1Identifier</returns>
        public static GS1Identifier New(GS1IdentifierType type, string value, string fieldName)
        {
            // Each overload has its own CreateNew, so overriding one does not change the other.
            // Identifiers built through the two-argument New get no FieldName from here.
            return m_CurrentFactory.CreateNew(type, value, fieldName);
        }
        #endregion

        #region Protected Virtual Methods
        /// <summary>
        /// Protected virtual method to create a new instance of 
        /// <seealso cref="GS1Identifier"/> without the FieldName property set.
        /// </summary>
        /// <param name="type"><see cref="GS1IdentifierType"/>The type of the identifier</param>
        /// <param name="value">The identifier value </param>
        /// <returns>A new instance of GS1Identifier</returns>
        protected virtual GS1Identifier CreateNew(GS1IdentifierType type, string value)
        {
            return new GS1Identifier(type,value);
        }

        /// <summary>
        /// Protected virtual method to create a new instance of GS1Identifier which the 
        /// FieldName property set.
        /// </summary>
        /// <param name="type"><see cref="GS1IdentifierType"/>The type of the identifier</param>
        /// <param name="value">The identifier value </param>
        /// <param name="fieldName">The name of the identifier</param>
        /// <returns>A new instance of GS1Identifier</returns>
        protected virtual GS1Identifier CreateNew(GS1IdentifierType type, string value, string fieldName)
        {
            return new GS1Identifier(type, value, fieldName);
        }
        #endregion
    } //-- End Of GS1IdentifierFactory Class
 } //-- End Of Namespace
