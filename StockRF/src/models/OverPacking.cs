/*
 * Represents an outer pack built on Packing that holds sub-packs keyed by string, a validation
 * flag and a location. The sub-pack dictionary is loaded lazily from the service returned by
 * OverPackingServiceFactory the first time Elements is read, then cached in m_Elements. Ordering
 * and equality both use the pack code, and two static helpers convert between the Etat enum and
 * its integer form.
 */
using com.jallarel.dotnet.stocksrf.services.factories;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using StockRF;
using System;
using System.Collections.Generic;

namespace com.jallarel.dotnet.stocksrf.models
{
    public class OverPacking : Packing, IComparable<OverPacking>, IEquatable<OverPacking>
    {
        #region Properties
        /// <summary>
        /// The explicit values 0 to 3 are the integers that GetEtatFromInt and GetIntFromEtat
        /// translate to and from.
        /// </summary>
        public enum Etat
        {
            None = 0, Ouvert = 1, Valide = 2, Livre = 3
        }
        #region IsValidated
        protected Boolean _IsValidated;

        public Boolean IsValidated
        {
            get
            {
                return _IsValidated;
            }
            set
            {
                _IsValidated = value;
            }
        }
        #endregion

        #region SubPacks
        public virtual Dictionary<string, SubPacking> Elements
        {
            get
            {
                // Only a null cache triggers a load, so an empty dictionary returned by the
                // service is kept and not reloaded. Setting m_Elements back to null forces the
                // next read to query the service again.
                if (null == m_Elements)
                {
                    m_Elements = LoadElements();
                }

                return m_Elements;
            }
        }

        protected Dictionary<string, SubPacking> m_Elements;
        #endregion

        #region Emplacement
        protected Location m_Emplacement;

        public Location Emplacement
        {
            get
            {
                return m_Emplacement;
            }
            set
            {
                m_Emplacement = value;
            }
        }
        #endregion

        #endregion

        #region Constructeur
        /// <summary>
        /// The base constructor may trim the code before it is stored, so Code can differ from
        /// pCode.
        /// </summary>
        internal OverPacking(string pCode, Boolean pIsValidated, Packaging pPackaging)
            : base(pCode, pPackaging)
        {
            _IsValidated = pIsValidated;
        }
        #endregion

        #region IComparable<OverPacking> Membres
        /// <summary>
        /// A null argument sorts before this instance (returns 1). Otherwise the codes are compared
        /// as strings, e.g. "A10" sorts before "A2".
        /// </summary>
        public virtual int CompareTo(OverPacking pOther)
        {
            if (null == pOther)
            {
                return 1;
            }

            return Code.CompareTo(pOther.Code);
        }
        #endregion

        #region IEquatable<OverPacking> Membres
        /// <summary>
        /// Two packs are equal when their codes are equal by ordinal string comparison, and null is
        /// never equal.
        /// </summary>
        public virtual bool Equals(OverPacking pOther)
        {
            if (null == pOther)
            {
                return false;
            }

            return m_Code.Equals(pOther.Code);
        }
        #endregion

        #region Methodes

        /// <summary>
        /// Charge la liste des sous-conditionnements qui composent ce suremballage.
        /// </summary>
        /// <returns>Ne devrait jamais retourner Nothing.</returns>
        protected virtual Dictionary<string, SubPacking> LoadElements()
        {
            // Casts the factory result to IOverPackingService and passes this pack so the service
            // can look up its sub-packs.
            IOverPackingService service = (IOverPackingService)OverPackingServiceFactory.New();
            return service.GetSubPackingDictionary(this);
        }



        /// <summary>
        /// Any integer outside 0 to 3, such as 7 or -1, falls back to None.
        /// </summary>
        public static OverPacking.Etat GetEtatFromInt(int etat)
        {
            switch (etat)
            {
                case 0: return OverPacking.Etat.None;
                case 1: return OverPacking.Etat.Ouvert;
                case 2: return OverPacking.Etat.Valide;
                case 3: return OverPacking.Etat.Livre;
                default: return OverPacking.Etat.None;
            }
        }

        public static int GetIntFromEtat(OverPacking.Etat etat)
        {
            switch (etat)
            {
                case OverPacking.Etat.None: return 0;
                case OverPacking.Etat.Ouvert: return 1;
                case OverPacking.Etat.Valide: return 2;
                case OverPacking.Etat.Livre: return 3;
                default: return 0;
            }
        }
        #endregion
    }
}
