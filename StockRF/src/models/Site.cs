/*
 * Describes a site identified by a code that is fixed after construction, with a settable name,
 * zone and zone name. IEquatable equality compares codes only, and ToString shows the name. The
 * static CurrentTerminalSite field holds one site shared by the whole process.
 */
using System;

namespace com.jallarel.dotnet.stocksrf.models
{
    public class Site : IEquatable<Site>
    {
        public static Site CurrentTerminalSite;
        public const string TypeOrigine = "O";
        public const string TypeDestination = "D";
        protected string m_Code;
        protected string m_Nom;
        protected string m_Zone;
        protected string m_NomZone;


        public virtual string Code
        {
            get { return m_Code; }
        }

       
        public virtual string Nom
        {
            get { return m_Nom; }
            set { m_Nom = value; }
        }
        
        public virtual string Zone
        {
            get { return m_Zone; }
            set { m_Zone = value; }
        }

        
        public virtual string NomZone
        {
            get { return m_NomZone; }
            set { m_NomZone = value; }
        }

        
        public Site(string pCode, string pNom)
        {
            m_Code = pCode;
            m_Nom = pNom;
        }
        /// <summary>
        /// With only a code given, the code also serves as the name, so ToString shows the code.
        /// </summary>
        public Site(string pCode)
        {
            m_Code = pCode;
            m_Nom = pCode;
        }

        public override string ToString()
        {
            return m_Nom;
        }

        public Site(string pCode, string pNom, string pZone, string pNomZone)
        {
            m_Code = pCode;
            m_Nom = pNom;
            m_Zone = pZone;
            m_NomZone = pNomZone;
        }

        /// <summary>
        /// Two sites with the same code are equal whatever their names or zones; a null Code on
        /// this instance throws.
        /// </summary>
        public bool Equals(Site pOther)
        {
            if (pOther == null)
            {
                return false;
            }
            return this.Code.Equals(pOther.Code);
        }
    }
}
