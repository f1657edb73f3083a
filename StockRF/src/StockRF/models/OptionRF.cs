/*
 * Models one option of a role and reads its settings from web services when they are first needed.
 * Most setting properties share one cached XOPTGETPAR result. The first getter to run fetches it
 * with the role code and the option code, and later getters read from that same result until
 * RefreshParams fetches it again. Integer settings are turned into enums by switch statements that
 * fall back to a default for unknown values. The Norme128 flag comes from a separate XTF128 call,
 * which is cached once per instance and never refreshed.
 */
using System;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf;
using com.jallarel.dotnet.stockrf.webservices;

namespace StockRF.models
{
    public class OptionRF
    {
        /// <summary>
        ///     Modes de saisie
        /// </summary>
        public enum ModesSaisie
        {
            /// <summary>
            /// Member values start at 0, but the server codes read by GetModeSaisieFromInt start at
            /// 1, so code 2 becomes Push (1).
            /// </summary>
            Free = 0,
            Push = 1,
            Cancellation = 2
        }

        /// <summary>
        ///     Modes de sur-conditionnenment
        /// </summary>
        public enum ModesSurConditionnement
        {
            /// <summary>
            /// As with ModesSaisie, server codes are one higher than these values:
            /// GetModeSurConditionnementFromInt maps code 3 to SurConditionnementBPBL (2).
            /// </summary>
            SurConditionnementStock = 0,
            Annulation = 1,
            SurConditionnementBPBL = 2
        }

        /// <summary>
        ///     Modes de gestion des blocages
        /// </summary>
        public enum StatutBlocage
        {
            /// <summary>
            /// The XTFMVTQTYSUP codes 1, 2 and 3 map to these members in order; their numeric
            /// values here are 0, 1 and 2.
            /// </summary>
            Blocage = 0,
            Avertissement = 1,
            Libre = 2
        }

        protected string m_Code;

        public virtual string Code
        {
            get
            {
                return m_Code;
            }
            set
            {
                m_Code = value;
            }
        }

        protected string m_Libelle;

        /// <summary>
        /// Read-only: the label is fixed by the constructor, while Code and Role can still be
        /// reassigned.
        /// </summary>
        public virtual string Libelle
        {
            get
            {
                return m_Libelle;
            }
        }

        /// <summary>
        /// Stays false until GetNorme128 has loaded m_Norme128; until then, m_Norme128 holds no
        /// server value.
        /// </summary>
        protected bool m_LoadNorme128;
        protected bool m_Norme128;
        /// <summary>
        /// Cached XOPTGETPAR result shared by every setting getter; null means it has not been
        /// fetched yet.
        /// </summary>
        protected WebService m_ResultWS;


        protected RoleRF m_Role;

        public virtual RoleRF Role
        {
            get
            {
                return m_Role;
            }
            set
            {
                m_Role = value;
            }
        }

        public virtual ModesSaisie ModeSaisie
        {
            get
            {
                // The first access fetches parameters for the current Role and Code, so Role must
                // be set by then, because Role.Code is read.
                if (m_ResultWS == null)
                {
                    m_ResultWS = GetParams();
                }
                // For example, XTFMOD 3 gives Cancellation, while 0 or any unknown value gives
                // Free.
                return GetModeSaisieFromInt(m_ResultWS.GetInt32("XTFMOD"));
            }
        }

        public virtual ModesSurConditionnement ModePalettisation
        {
            get
            {
                if (m_ResultWS == null)
                {
                    m_ResultWS = GetParams();
                }
                // XTFMODPAL uses the same scheme: 2 gives Annulation, and unknown values give
                // SurConditionnementStock.
                return GetModeSurConditionnementFromInt(m_ResultWS.GetInt32("XTFMODPAL"));
            }
        }
        
        public virtual StatutBlocage StatutBlocageMouvementQuantitySuperieure
        {
            get
            {
                if (m_ResultWS == null)
                {
                    m_ResultWS = GetParams();
                }
                // Any value other than 2 or 3 yields Blocage, so only those two codes relax the
                // check.
                switch (m_ResultWS.GetInt32("XTFMVTQTYSUP"))
                {
                    case 1: return StatutBlocage.Blocage;
                    case 2: return StatutBlocage.Avertissement;
                    case 3: return StatutBlocage.Libre;
                    default: return StatutBlocage.Blocage;
                }
            }
        }

        public virtual bool IsSuspendEnabled
        {
            get
            {
                if (m_ResultWS == null)
                {
                    m_ResultWS = GetParams();
                }
                return m_ResultWS.GetBoolean("XTFFLGSUS");
            }
        }
        
        public virtual bool IsAnomalyEnabled
        {
            get
            {
                if (m_ResultWS == null)
                {
                    m_ResultWS = GetParams();
                }
                return m_ResultWS.GetBoolean("XTFFLGANO");
            }
        }

        public virtual bool IsPackagingManaged
        {
            get
            {
                if (m_ResultWS == null)
                {
                    m_ResultWS = GetParams();
                }
                return m_ResultWS.GetBoolean("XTFFLGEMB");
            }
        }
        
        public virtual bool IsDoubleScanManaged
        {
            get
            {
                if (m_ResultWS == null)
                {
                    m_ResultWS = GetParams();
                }
                return m_ResultWS.GetBoolean("XTFFLGDBLSCA");
            }
        }

        /// <summary>
        /// Only stores the fields; no web service is called until a setting or GetNorme128 is read.
        /// </summary>
        public OptionRF(string pCode, string pLibelle, RoleRF pRole)
        {
            m_Code = pCode;
            m_Libelle = pLibelle;
            m_Role = pRole;
        }

        /// <summary>
        ///     Indque si la norme 128 est active sur le site de l'option
        /// </summary>
        /// <returns></returns>
        public virtual bool GetNorme128()
        {
            // The value is fetched once per instance; RefreshParams does not clear this cache, so
            // a changed setting is seen only by a new OptionRF.
            if (!m_LoadNorme128)
            {
                var WSParam = new SubProgSimpleParams();
                WSParam.Set("XROLE", Convert.ToString(Role.Code));
                WSParam.Set("XOPTION", Code);
                var Result = new WebService("XTF128", WSParam);
                VerticalApp.WebServiceServerManager.Execute(Result);
                m_LoadNorme128 = true;
                m_Norme128 = Result.GetBoolean("XTF128");
            }
            return m_Norme128;
        }

        /// <summary>
        /// Replaces the shared cached result so that the following getters read current server
        /// values; it calls the service right away rather than just clearing the cache.
        /// </summary>
        public virtual void RefreshParams()
        {
            m_ResultWS = GetParams();
        }

        /// <summary>
        /// Sends XROLE as the role's integer code converted to a string and XOPTION as the option
        /// code, then returns the executed result without caching it; the getters and RefreshParams
        /// store it.
        /// </summary>
        protected virtual WebService GetParams()
        {
            var WSParam = new SubProgSimpleParams();
            WSParam.Set("XROLE", Convert.ToString(Role.Code));
            WSParam.Set("XOPTION", Code);
            var Result = new WebService("XOPTGETPAR", WSParam);
            VerticalApp.WebServiceServerManager.Execute(Result);
            return Result;
        }

        protected virtual ModesSaisie GetModeSaisieFromInt(int modeSaisie)
        {
            switch (modeSaisie)
            {
                case 1: return ModesSaisie.Free;
                case 2: return ModesSaisie.Push;
                case 3: return ModesSaisie.Cancellation;
                // The fallback keeps the mode usable when the server sends 0 or an unexpected
                // code.
                default: return ModesSaisie.Free;
            }
        }

        protected virtual ModesSurConditionnement GetModeSurConditionnementFromInt(int modeSurConditionnement)
        {
            switch (modeSurConditionnement)
            {
                case 1: return ModesSurConditionnement.SurConditionnementStock;
                case 2: return ModesSurConditionnement.Annulation;
                case 3: return ModesSurConditionnement.SurConditionnementBPBL;
                default: return ModesSurConditionnement.SurConditionnementStock;
            }
        }
    }
}
