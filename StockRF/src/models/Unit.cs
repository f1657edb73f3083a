/*
 * Describes a unit of measure with a code, designation, type codes, a decimal-place count and a
 * conversion coefficient, and checks whether a quantity fits the allowed decimals. The
 * constructors set every field once; only Coefficient can change afterwards.
 */
using System;

namespace com.jallarel.dotnet.stocksrf.models
{
	public class Unit
	{
		#region Attributs
		protected string m_Code;
        protected string m_Designation;
        protected int m_Type;
        protected int m_TypeConditionnement;
        protected bool m_AlterableCoefficient;
        protected decimal m_Coefficient;
        protected int m_DecimalPlaces;
		#endregion

		#region Proprietes
		public virtual string Code { get { return m_Code; } }
        /// <summary>
        /// Falls back to the code when the designation is null or empty.
        /// </summary>
        public virtual string Designation { get { if (!string.IsNullOrEmpty(m_Designation)) return m_Designation; else return m_Code; } }
		public virtual int Type { get { return m_Type; } }
        public virtual int TypeConditionnement { get { return m_TypeConditionnement; } }
        public virtual bool AlterableCoefficient { get { return m_AlterableCoefficient; } }
        public virtual decimal Coefficient { get { return m_Coefficient; } set { m_Coefficient = value; } }
        public virtual int DecimalPlaces { get { return m_DecimalPlaces; } }
		#endregion

		#region Constructeurs
		public Unit(string pCode, string pDesignation, int pType, int pTypeConditionnement, int pDecimalPlaces, decimal pCoefficient, bool pAlterableCoefficient)
		{
			m_Code = pCode;
			m_Designation = pDesignation;
			m_Type = pType;
			m_TypeConditionnement = pTypeConditionnement;
			m_DecimalPlaces = pDecimalPlaces;
            m_Coefficient = pCoefficient;
            m_AlterableCoefficient = pAlterableCoefficient;
		}

        /// <summary>
        /// The shorter constructors chain to the full one: a missing coefficient becomes 1 and
        /// AlterableCoefficient becomes false.
        /// </summary>
        public Unit(string pCode, string pDesignation, int pType, int pTypeConditionnement, int pDecimalPlaces, decimal pCoefficient)
            : this(pCode, pDesignation, pType, pTypeConditionnement, pDecimalPlaces, pCoefficient, false)
        {

        }

        public Unit(string pCode, string pDesignation, int pType, int pTypeConditionnement, int pDecimalPlaces)
            : this(pCode, pDesignation, pType, pTypeConditionnement, pDecimalPlaces, 1, false)
        {

        }
		#endregion

        #region Methodes

        /// <summary>
        /// Fonction Indiquant si la valeur passée en paramètre permet bien de respecter le nombre de décimale
        /// </summary>
        /// <param name="pValue">Valeur à tester</param>
        /// <returns>true si la valeur passée en paramètre peut être utilisée. false si le nombre de décimale est invalide.</returns>
        public virtual bool IsCongruent(decimal pValue)
        {

            // Scales the value by 10 to the power DecimalPlaces and accepts it only if the result
            // has no fractional part. With 2 decimals, 1.25 becomes 125 and passes, while 1.255
            // becomes 125.5 and fails. With 0 decimals the multiplier is 1, so only whole numbers
            // pass.
            int CoeffMultiple = Convert.ToInt32(Math.Pow(10, this.m_DecimalPlaces));

            decimal test = (pValue * CoeffMultiple);

            return test.Equals(Math.Floor(test));
        }

		#endregion
	}
}
