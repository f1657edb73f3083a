using com.jallarel.dotnet.stocksrf.models.factories;
using System;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    /// <summary>
    /// factory pour les lignes de reception expected
    /// </summary>
    public class ReceptionExpectedLineFactory : Object
    {
        #region Singleton

        /// <summary>
        /// instance courante de la factory
        /// </summary>
        private static ReceptionExpectedLineFactory m_CurrentFactory = new ReceptionExpectedLineFactory();

        /// <summary>
        /// modifie la factory courante
        /// </summary>
        /// <param name="pNewFactory">nouvelle factory</param>
        public static void ChangeImplementation(ReceptionExpectedLineFactory pNewFactory)
        {
            // A null replacement is refused so New always has an instance to forward to.
            if (pNewFactory != null)
            {
                m_CurrentFactory = pNewFactory;
            }
            else
            {
                throw new ArgumentNullException();
            }
        }

        #endregion

        #region Méthodes

        /// <summary>
        /// renvoie la ligne de reception expected correspondant au paramètre choisi
        /// </summary>
        /// <param name="receptionExpected">receptionExpected</param>
        /// <param name="line">numero de ligne</param>
        /// <param name="originType">type d'origine</param>
        /// <param name="originCode">code de l'origine</param>
        /// <param name="originLine">numero de ligne dans la commande</param>
        /// <param name="originSequence">numero de sequence</param>
        /// <param name="item">article</param>
        /// <returns></returns>
        public static ReceptionExpectedLine New(ReceptionExpected receptionExpected, int line, ReceptionExpectedOriginType originType, string originCode, int originLine, int originSequence, Item item)
        {
            // Forwards to the current factory so a replacement installed through
            // ChangeImplementation decides how lines are built.
            return m_CurrentFactory.CreateNew(receptionExpected, line, originType, originCode, originLine, originSequence, item);
        }
        #endregion

        #region Méthodes protégées

        /// <summary>
        /// Renvoi une ligne de reception expected suivant les paramètres
        /// </summary>
        /// <param name="receptionExpected">receptionExpected</param>
        /// <param name="line">numero de ligne</param>
        /// <param name="originType">type d'origine</param>
        /// <param name="originCode">code de l'origine</param>
        /// <param name="originLine">numero de ligne dans la commande</param>
        /// <param name="originSequence">numero de sequence</param>
        /// <param name="item">article</param>
        /// <returns></returns>
        protected virtual ReceptionExpectedLine CreateNew(ReceptionExpected receptionExpected, int line, ReceptionExpectedOriginType originType, string originCode, int originLine, int originSequence, Item item)
        {
            return new ReceptionExpectedLine(receptionExpected, line, originType, originCode, originLine, originSequence, item);
        }
        #endregion


    }
}
