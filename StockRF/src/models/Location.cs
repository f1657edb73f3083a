/*
 * Location identified only by its code, which is fixed at construction. CompareTo and Equals both
 * delegate to the code strings, and a null argument makes CompareTo return 1 and Equals return
 * false.
 */
namespace com.jallarel.dotnet.stocksrf.models
{
    public class Location :  System.IComparable<Location>, System.IEquatable<Location> 
    {

        protected string m_Code;
        

        public string Code
        {
            get { return m_Code; }
        }
        

        public Location(string pCode)
        {
            m_Code = pCode;
        }

        public virtual int CompareTo(Location pOther)
        {
            if (pOther == null)
                return 1;

            return Code.CompareTo(pOther.Code);
        }

        public virtual bool Equals(Location pOther)
        {
            if (pOther == null)
                return false;

            return Code.Equals(pOther.Code);
        }

    }
}
