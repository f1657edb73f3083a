using System;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
	/// <summary>
	/// Static factory for DocumentX3 whose implementation can be replaced. Every New call uses the
	/// current implementation, which can only be swapped for a non-null one.
	/// </summary>
	public class DocumentX3Factory
    {
        /// <summary>
        /// Implementation courante
        /// </summary>
        private static DocumentX3Factory m_CurrentFactory = new DocumentX3Factory();

        /// <summary>
        /// Méthode permettant de changer l'implémentation utilisée lors de la création de nouvelles variables de type DocumentX3
        /// </summary>
        /// <param name="pNewFactory">Nouvelle implémentation à utiliser lors de la création de nouvelles variables de type DocumentX3</param>
        /// <exception cref="System.ArgumentNullException">pNewFactory est null</exception>
        public static void ChangeImplementation(DocumentX3Factory pNewFactory)
        {
            if (pNewFactory != null)
            {
                DocumentX3Factory.m_CurrentFactory = pNewFactory;
            }
            else
            {
                throw new System.ArgumentNullException();
            }
        }

        /// <summary>
        /// Instancie une nouvelle variable de type DocumentX3 à l'aide de l'implémentation courante
        /// </summary>
        /// <param name="code">Code de l'opération</param>
        /// <param name="type">Type du document</param>
        /// <returns>Document X3</returns>
        public static DocumentX3 New(string code, DocumentX3Type type)
        {
            return m_CurrentFactory.CreateNew(code, type);
        }

        /// <summary>
        /// Instancie une nouvelle variable de type DocumentX3
        /// </summary>
        /// <param name="code">Code de l'opération</param>
        /// <param name="type">Type du document</param>
        protected virtual DocumentX3 CreateNew(string code, DocumentX3Type type)
        {
            // Nothing is cached, so each call returns a new document even for the same code and
            // type.
            return new DocumentX3(code, type);
        }
    }
}
