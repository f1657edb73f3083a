/*
 * Supplier identified by a code and a name, both set at construction and read-only afterwards;
 * equality is not overridden, so Equals compares references.
 */
namespace com.jallarel.dotnet.stocksrf.models
{
    public class Supplier
    {
        protected string m_Code;
        protected string m_Nom;

        public virtual string Code
        {
            get { return m_Code; }
        }

        public virtual string Nom
        {
            get { return m_Nom; }
        }

        public Supplier(string pCode, string pNom)
        {
            m_Code = pCode;
            m_Nom = pNom;
        }
    }
}
