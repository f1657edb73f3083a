using System;

namespace com.jallarel.dotnet.stocksrf.models.factories
{

	/// <summary>
	/// Same pattern as the other factories: one static implementation, swapped with
	/// ChangeImplementation and extended by overriding CreateNew.
	/// </summary>
	public class ApplicationFileFactory
    {
        /// <summary>
        /// Implementation courante
        /// </summary>
        private static ApplicationFileFactory m_CurrentFactory = new ApplicationFileFactory();

        /// <summary>
        /// Méthode permettant de changer l'implémentation utilisée lors de la création de nouvelles variables de type ApplicationFile
        /// </summary>
        /// <param name="pNewFactory">Nouvelle implémentation à utiliser lors de la création de nouvelles variables de type ApplicationFile</param>
        /// <exception cref="System.ArgumentNullException">pNewFactory est null</exception>
        public static void ChangeImplementation(ApplicationFileFactory pNewFactory)
        {
            // A null factory is refused, so New always has an implementation to call.
            if (pNewFactory != null)
            {
				ApplicationFileFactory.m_CurrentFactory = pNewFactory;
			}
            else
            {
                throw new System.ArgumentNullException();
            }
        }

        /// <summary>
        /// Instancie une nouvelle variable de type ApplicationFile à l'aide de l'implémentation courante
        /// </summary>
        /// <param name="applicationType">Informations de l'application associée au fichier</param>
        /// <param name="folderName">Informations de l'application associée au fichier</param>
        /// <returns>ApplicationFile créé</returns>
        public static ApplicationFile New(ApplicationFile.Types applicationType, string verticalName, string specificName, string folderName)
        {
            // All four arguments, including verticalName and specificName, are passed through
            // unchanged to the current implementation.
            return m_CurrentFactory.CreateNew(applicationType, verticalName, specificName, folderName);
        }

        /// <summary>
        /// Instancie une nouvelle variable de type ApplicationFile
        /// </summary>
        /// <param name="applicationType">Informations de l'application associée au fichier</param>
        /// <param name="folderName">Informations de l'application associée au fichier</param>
        /// <returns></returns>
        protected virtual ApplicationFile CreateNew(ApplicationFile.Types applicationType, string verticalName, string specificName, string folderName)
        {
			// The default implementation creates a new ApplicationFile on every call, and nothing
			// is cached.
			return new ApplicationFile( applicationType, verticalName, specificName, folderName);
		}
	}
}
