/*
 * Packing nested under an OverPacking parent, carrying the RF transaction elements attached to it
 * plus a refusal flag, a validated flag and an error message. Ordering sorts by parent first and
 * then by the sub-packing's own code within the same parent, while equality looks at its own code
 * only. IsValidated has no setter here, so it can only change through a subclass.
 */
using System;
using System.Collections.Generic;

namespace com.jallarel.dotnet.stocksrf.models
{
    public class SubPacking : Packing, IComparable<SubPacking>, IEquatable<SubPacking>
    {
        protected OverPacking m_Parent;
        /// <summary>
        /// Created with the object and returned live by the getter, so callers add elements to this
        /// list directly.
        /// </summary>
        protected List<ElementTransactionRF> m_ElementsTransactionRF = new List<ElementTransactionRF>();
        protected bool m_RefuseParX3;
        protected bool m_IsValidated;
        protected string m_MessageErreur;

        public List<ElementTransactionRF> ElementsTransactionRF
        {
            get { return m_ElementsTransactionRF; }
        }
        public bool IsValidated
        {
            get { return m_IsValidated; }
        }
        public bool RefuseParX3
        {
            get { return m_RefuseParX3; }
            set { m_RefuseParX3 = value; }
        }
        public string MessageErreur
        {
            get
            {
                // A null message is returned as an empty string.
                if (string.IsNullOrEmpty(m_MessageErreur))
                {
                    return "";
                }
                return m_MessageErreur;
            }
            set { m_MessageErreur = value; }
        }
        public OverPacking Parent
        {
            get { return m_Parent; }
        }

        public SubPacking(OverPacking pParent, string pCode, Packaging pPackaging)
            : base(pCode, pPackaging)
        {
            this.m_Parent = pParent;
        }

        /// <summary>
        /// Requires a non-null Parent; within one parent codes decide, otherwise the parents' order
        /// decides whatever the codes are.
        /// </summary>
        public virtual int CompareTo(SubPacking pOther)
        {
            if (pOther == null)
            {
                return 1;
            }
            if (this.Parent.Equals(pOther.Parent))
            {
                return this.Code.CompareTo(pOther.Code);
            }
            else
            {
                return this.Parent.CompareTo(pOther.Parent);
            }
        }

        /// <summary>
        /// Two sub-packings with the same code under different parents count as equal here, while
        /// CompareTo orders them apart.
        /// </summary>
        public virtual bool Equals(SubPacking pOther)
        {
            if (pOther == null)
            {
                return false;
            }
            return this.m_Code.Equals(pOther.Code);
        }
    }
}
