/*
 * Represents a stock status by a code and a wording, both fixed at construction. Ordering and
 * equality use the code alone. Type classifies the status by the first letter of its code, checked
 * in the order A, Q, R.
 */
using System;

namespace com.jallarel.dotnet.stocksrf.models
{
    public class StockStatus : IComparable<StockStatus>, IEquatable<StockStatus>
    {
        public enum Types
        {
            
            A,
            Q,
            R,
            undefined
        }
         
        protected string m_Code;

        protected string m_Wording;

        public virtual string Code
        {
            get { return m_Code; }
        }

        public virtual string Wording
        {
            get { return m_Wording; }
        }

        public StockStatus(string pCode, string pWording)
        {
            m_Code = pCode;
            m_Wording = pWording;
        }

        public virtual int CompareTo(StockStatus pOther)
        {
            if (pOther == null)
            {
                // A null other status sorts before this one.
                return 1;
            }
            // Uses string.CompareTo, which compares with the current culture.
            return this.m_Code.CompareTo(pOther.Code);
        }

        public virtual bool Equals(StockStatus pOther)
        {
            if (pOther == null)
            {
                return false;
            }
            return this.m_Code.Equals(pOther.Code);
        }

        public virtual Types Type
        {
            get
            {
                // StartsWith is case-sensitive, so "A1" gives A while "a1" or an empty code gives
                // undefined; a null code throws.
                if (this.m_Code.StartsWith("A"))
                {
                    return Types.A;
                }
                else if (this.m_Code.StartsWith("Q"))
                {
                    return Types.Q;
                }
                else if (this.m_Code.StartsWith("R"))
                {
                    return Types.R;
                }
                else
                {
                    return Types.undefined;
                }
            }
        }

    }
}
