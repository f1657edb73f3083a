/*
 * Describes the header of a list to move: site, code, requested processing date, preparer, option,
 * status, priority, line counts, designation and a Transfert1N value. Most fields are fixed by the
 * constructor, and only the status and the two line counts can be changed later. Status values
 * arrive as integers 1 to 5 and are converted through ListStatusCorrespondence, which does not
 * match the enum's own underlying values 0 to 4. EtatShort reduces the status to one letter for
 * display.
 */
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.jallarel.dotnet.stocksrf.models
{
    public class ListToMove
    {

        public enum ListStatus
        {
            /// <summary>
            /// The underlying values 0 to 4 are one less than the external codes in
            /// ListStatusCorrespondence, so an external integer must never be cast straight to this
            /// enum.
            /// </summary>
            Typed = 0,  //saisie
            Processing = 1,//en cours
            Suspended = 2,//suspendue
            Completed = 3,//terminée
            Anomaly = 4//anomalie
        }

        /// <summary>
        /// Maps an external code to a status, so 3 gives Suspended, whose enum value is 2.
        /// </summary>
        public static Dictionary<int, ListStatus> ListStatusCorrespondence = new Dictionary<int, ListStatus>()
        {
            {1, ListStatus.Typed},
            {2, ListStatus.Processing},
            {3, ListStatus.Suspended},
            {4, ListStatus.Completed},
            {5, ListStatus.Anomaly}
        };

        protected Site m_Site;
        protected string m_Code;
        protected DateTime m_DateTraitementSouhaitee;
        protected User m_Preparateur;
        protected string m_Option;
        protected ListStatus m_Etat;
        protected int m_Priorite;
        protected int m_NombreLignes;
        protected int m_NombreLignesComptees;
        protected string m_Designation;
        protected int m_Transfert1N;

        public virtual Site Site
        {
            get { return m_Site; }
        }

        public virtual string Code
        {
            get { return m_Code; }
        }

        public virtual DateTime DateTraitementSouhaitee
        {
            get { return m_DateTraitementSouhaitee; }
        }

        public virtual User Preparateur
        {
            get { return m_Preparateur; }
        }

        /// <summary>
        /// Reads the preparer's code directly, so it requires a non-null preparer.
        /// </summary>
        public virtual string CodePreparateur
        {
            get { return m_Preparateur.Code; }
        }

        public virtual string Option
        {
            get { return m_Option; }
        }

        public virtual ListStatus Etat
        {
            get { return m_Etat; }
            set
            {
                m_Etat = value;
            }
        }
        /// <summary>
        /// Returns S for Suspended, E for Anomaly and an empty string for all other statuses.
        /// </summary>
        public virtual string EtatShort
        {
            get
            {
                switch (m_Etat)
                {
                    case ListStatus.Suspended:

                        return "S";

                    case ListStatus.Anomaly:

                        return "E";

                    default:

                        return "";

                }
            }
        }

        public virtual int Priorite
        {
            get { return m_Priorite; }
        }

        /// <summary>
        /// The constructor does not set the line counts, so both start at 0 until assigned.
        /// </summary>
        public virtual int NombreLignes
        {
            get { return m_NombreLignes; }
            set
            {
                m_NombreLignes = value;
            }
        }

        public virtual int NombreLignesComptees
        {
            get { return m_NombreLignesComptees; }
            set
            {
                m_NombreLignesComptees = value;
            }
        }

        public virtual string Designation
        {
            get { return m_Designation; }
        }

        public virtual int Transfert1N
        {
            get { return m_Transfert1N; }
        }

        /// <summary>
        /// pRole is stored as Option and pTran1N as Transfert1N. The status is already an enum
        /// here, not an external code.
        /// </summary>
        public ListToMove(Site pSite, DateTime pDateTraitement, string pCode, string pRole, User pPreparateur, ListStatus pEtat, int pPriorite, string pDesignation, int pTran1N)
        {
            m_Site = pSite;
            m_DateTraitementSouhaitee = pDateTraitement;
            m_Code = pCode;
            m_Option = pRole;
            m_Preparateur = pPreparateur;
            m_Etat = pEtat;
            m_Priorite = pPriorite;
            m_Designation = pDesignation;
            m_Transfert1N = pTran1N;
        }


        /// <summary>
        /// Unknown codes, for example 0 or 9, map to Anomaly.
        /// </summary>
        public static ListStatus GetListStatusFromInt(int status)
        {
            if (ListStatusCorrespondence.TryGetValue(status, out ListStatus listStatus))
                return listStatus;

            return ListStatus.Anomaly ;
        }
        /// <summary>
        /// Reverse scan of the table, so Completed gives 4. A value absent from the table gives the
        /// default key 0, which is not one of the external codes.
        /// </summary>
        public static int GetIntFromListStatus(ListStatus status)
        {

          return  ListStatusCorrespondence.FirstOrDefault(x => x.Value.Equals(status)).Key;

        }
    }
}
