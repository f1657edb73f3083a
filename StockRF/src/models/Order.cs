/*
 * Models a customer order whose code, customer and status are fixed when it is built. The status
 * arrives as a text label and is mapped to the Statuts enum, and StatutShort turns it back into a
 * two-letter code for display. The shipping date, order date and lines-to-ship count are protected
 * fields with read-only properties, and this constructor does not set them.
 */
using System;

namespace com.jallarel.dotnet.stocksrf.models
{
    public class Order
    {
        #region Properties
        public enum Statuts
        {
            APreparer, ATerminer, EnCours
        }

        protected string m_Code;
        protected Customer m_Client;
        protected Statuts m_Statut;
        protected DateTime m_DateExpedition;
        protected DateTime m_DateCommande;
        protected int m_NombreLignesAExpedier;

        public virtual string Code
        {
            get
            {
                return m_Code;
            }
        }

        public virtual Customer Client
        {
            get
            {
                return m_Client;
            }
        }

        public virtual Statuts Statut
        {
            get
            {
                return m_Statut;
            }
        }

        /// <summary>
        /// Both CodeClient and ClientCodeNom read through m_Client, so they need an order built
        /// with a non-null customer.
        /// </summary>
        public virtual string CodeClient
        {
            get
            {
                return m_Client.Code;
            }
        }

        public virtual string ClientCodeNom
        {
            get
            {
                // Joins code and name with a single space, e.g. code C01 and name Shop give "C01
                // Shop".
                return m_Client.Code + " " + m_Client.Nom;
            }
        }

        public virtual DateTime DateExpedition
        {
            get
            {
                return m_DateExpedition;
            }
        }

        public virtual DateTime DateCommande
        {
            get
            {
                return m_DateCommande;
            }
        }

        public virtual int NombreLignesAExpedier
        {
            get
            {
                return m_NombreLignesAExpedier;
            }
        }

        public virtual string StatutShort
        {
            get
            {
                // Starts empty, so a status outside the three cases yields an empty string. Each
                // listed status maps to its own code: APreparer to AP, ATerminer to AT and EnCours
                // to EC.
                string r = "";
                switch (m_Statut)
                {
                    case Statuts.APreparer:
                        r = "AP";
                        break;
                    case Statuts.ATerminer:
                        r = "AT";
                        break;
                    case Statuts.EnCours:
                        r = "EC";
                        break;
                }

                return r;
            }
        }
        #endregion

        #region Constructeur
        public Order(string pCode, Customer pClient, string pStatut)
        {
            m_Code = pCode;
            m_Client = pClient;

            // The order's status depends on this argument matching one of the labels below
            // exactly.
            SetStatusFromX3Value(pStatut);
        }
        #endregion

        /// <summary>
        /// Compares the label ordinally, so case and accents must match one of the three fixed
        /// texts. Any other text, including null, leaves m_Statut unchanged, which in a new Order
        /// is the enum default APreparer.
        /// </summary>
        protected void SetStatusFromX3Value(string Value)
        {
            switch (Value)
            {
                case "A préparer":
                    m_Statut = Statuts.APreparer;
                    break;
                case "A terminer":
                    m_Statut = Statuts.ATerminer;
                    break;
                case "En-cours":
                    m_Statut = Statuts.EnCours;
                    break;
            }
        }
    }
}
