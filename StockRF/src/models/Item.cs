/*
 * Describes an article identified by its code: designation, type, SSCC handling flag, stock unit,
 * packaging units keyed by unit code, and flags saying which stock columns the article uses.
 * Equality and ordering depend only on the code. GetDetailArticle fills most fields from the
 * XITMDET web service for a given site, and GetLots reads the article's lots from XLISLOTITM.
 * GetUnits builds a display list of units, first calling GetDetailArticle for the current user's
 * site when the stock unit is not loaded yet or a reload is forced.
 */
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.exceptions;
using com.jallarel.dotnet.stocksrf.models.factories;
using System;
using System.Collections.Generic;
using System.Linq;
namespace com.jallarel.dotnet.stocksrf.models
{
    public class Item: IComparable<Item>, IEquatable<Item>
    {

        protected string m_Code;
        protected string m_Designation;
        protected string m_Type;
        protected bool m_GestionSSCC;
        protected Unit m_UniteStock;
        /// <summary>
        /// Keyed by unit code. UniteConditionnement reads its first entry, and its setter replaces
        /// the whole content with a single unit.
        /// </summary>
        protected Dictionary<string, Unit> m_UnitesConditionnement = new Dictionary<string, Unit>();

        // Champs d'ouverture des colonnes de l'article
        protected bool m_UsesPackagingUnit = true;
        /// <summary>
        /// The usage flags start true and stay so until GetDetailArticle overwrites them with the
        /// web service values.
        /// </summary>
        protected bool m_UsesLocation = true;
        protected bool m_UsesPallet = true;
        protected bool m_UsesLot = true;
        protected bool m_UsesSublot = true;
        protected bool m_UsesSerialNumber = true;
        protected bool m_UsesExpiryDate = true;

        /// <summary>
        /// GetDetailArticle does not set this flag, and in the shown code it changes only through
        /// its property.
        /// </summary>
        protected bool m_AreDetailsAllreadyLoaded = false;

        /// <summary>
        /// A null target returns 1, so this item sorts after null. Otherwise the codes are compared
        /// with string.CompareTo, which is culture-sensitive.
        /// </summary>
        public virtual int CompareTo(Item pTarget)
        {
            if (pTarget == null)
                return 1;

            return Code.CompareTo(pTarget.Code);
        }

        /// <summary>
        /// Compares codes with string.Equals, which is ordinal and case-sensitive, and a null
        /// argument gives false.
        /// </summary>
        public virtual bool Equals(Item pOther)
        {
            if (pOther == null)
                return false;

            return m_Code.Equals(pOther.Code);
        }

        public virtual string Code
        {
            get { return m_Code; }
        }

        public virtual string Designation
        {
            get { return m_Designation; }
            set
            {
                m_Designation = value;
            }
        }

        public virtual string Type
        {
            get { return m_Type; }
            set
            {
                m_Type = value;
            }
        }

        public virtual bool GestionSSCC
        {
            get { return m_GestionSSCC; }
            set
            {
                m_GestionSSCC = value;
            }
        }
  

      /// <summary>
      /// The getter returns the first entry of the packaging-unit dictionary, or null when it is
      /// empty. The setter clears the dictionary and, unless the value is null, stores that single
      /// unit under its code, so any other packaging units are dropped.
      /// </summary>
      public virtual Unit UniteConditionnement
        {
            get
            {
                if (m_UnitesConditionnement.Count>0)
                {
                    return m_UnitesConditionnement.ElementAt(0).Value;
                }
                return null;
            }
            set
            {
                m_UnitesConditionnement.Clear();
                if (value != null)
                {
                    m_UnitesConditionnement.Add(value.Code, value);
                }
            }
        }

        /// <summary>
        /// The setter stores the dictionary reference it is given, so later changes made by the
        /// caller are seen here and the reverse.
        /// </summary>
        public virtual Dictionary<string,Unit> UnitesConditionnement
        {
            get { return m_UnitesConditionnement; }
            set
            {
                m_UnitesConditionnement = value;
            }
        }

        public virtual bool UsesPackagingUnit
        {
            get { return m_UsesPackagingUnit; }
            set
            {
                m_UsesPackagingUnit = value;
            }
        }

        public virtual bool UsesLocation
        {
            get { return m_UsesLocation; }
            set
            {
                m_UsesLocation = value;
            }
        }

        public virtual bool UsesPallet
        {
            get { return m_UsesPallet; }
            set
            {
                m_UsesPallet = value;
            }
        }

        public virtual bool UsesLot
        {
            get { return m_UsesLot; }
            set
            {
                m_UsesLot = value;
            }
        }

        public virtual bool UsesSublot
        {
            get { return m_UsesSublot; }
            set
            {
                m_UsesSublot = value;
            }
        }

        public virtual bool UsesSerialNumber
        {
            get { return m_UsesSerialNumber; }
            set
            {
                m_UsesSerialNumber = value;
            }
        }

        public virtual bool UsesExpiryDate
        {
            get { return m_UsesExpiryDate; }
            set
            {
                m_UsesExpiryDate = value;
            }
        }

        public virtual Unit UniteStock
        {
            get { return m_UniteStock; }
            set
            {
                m_UniteStock = value;
            }
        }

        public virtual bool AreDetailsAllreadyLoaded{
            get { return m_AreDetailsAllreadyLoaded; }
            set
            {
                m_AreDetailsAllreadyLoaded = value;
            }
        }

        /// <summary>
        /// The designation defaults to N/C, and no packaging unit is stored.
        /// </summary>
        public Item(string pCode)
        {
            m_Code = pCode;
            m_Designation = "N/C";
        }

        /// <summary>
        /// Goes through the UniteConditionnement setter, so a null unit leaves the dictionary
        /// empty.
        /// </summary>
        public Item(string pCode,string pDesignation, Unit pUnite)
        {
            m_Code = pCode;
            m_Designation = pDesignation;
            UniteConditionnement = pUnite;
        }


        public Item(string pCode, string pDesignation)
        {
            m_Code = pCode;
            m_Designation = pDesignation;
            UniteConditionnement = null;
        }

        /// <summary>
        /// The designation defaults to a single dash.
        /// </summary>
        public Item(string pCode, Unit pUnite)
        {
            m_Code = pCode;
            m_Designation = "-";
            UniteConditionnement = pUnite;
        }

        public Item(string pCode, string pDesignation, Unit pUnite, bool pGestionSSCC)
        {
            m_Code = pCode;
            m_Designation = pDesignation;
            UniteConditionnement = pUnite;
            m_GestionSSCC = pGestionSSCC;
        }

        public override string ToString()
        {
            return m_Code;
        }

        /// <summary>
        /// Sends the item code as XITMREF and the site code as XSITE, so pSite must not be null.
        /// After the call it overwrites the designation, all usage flags and the stock unit. It
        /// then clears the packaging units and refills them from the returned table, and when no
        /// table comes back the dictionary stays empty.
        /// </summary>
        public virtual void GetDetailArticle(Site pSite)
        {
            SubProgSimpleParams lParameters = new SubProgSimpleParams();
            lParameters.Set("XITMREF", Code);
            lParameters.Set("XSITE", pSite.Code);
            WebService lBarSetService = new WebService("XITMDET", lParameters);
            VerticalApp.WebServiceServerManager.Execute(lBarSetService);



            m_Designation = lBarSetService.GetField("XITMDES");
            m_UsesPackagingUnit = lBarSetService.GetBoolean("XGESUNITE");
            m_UsesLocation = lBarSetService.GetBoolean("XGESEMP");
            m_UsesLot = lBarSetService.GetBoolean("XGESLOT");
            m_UsesSublot = lBarSetService.GetBoolean("XGESSLO");
            m_UsesSerialNumber = lBarSetService.GetBoolean("XGESSERIE");
            m_UsesPallet = lBarSetService.GetBoolean("XGESPAL");
            m_UsesExpiryDate = lBarSetService.GetBoolean("XGESSHIDAT");
            m_UniteStock = UnitFactory.Get(lBarSetService.GetField("XSTU"));
            m_UnitesConditionnement.Clear();
            X3Table tableUnitesConditionnement = lBarSetService.GetTable();
            if (tableUnitesConditionnement != null)
            {
                foreach (X3TableLine lLigne in tableUnitesConditionnement.Lines)
                {
                    // Rows with an empty XUNIUC are skipped. Because the indexer assigns rather
                    // than adds, a repeated unit code keeps the values of its last row.
                    if (!string.IsNullOrEmpty(lLigne.Get("XUNIUC")))
                    {
                        m_UnitesConditionnement[lLigne.Get("XUNIUC")] = UnitFactory.Get(lLigne.Get("XUNIUC"), lLigne.GetDecimal("XCOEUC"), lLigne.GetBoolean("XCOEFFMOD"));
                    }
                }
            }
        }


        /// <summary>
        /// Queries lots by item code only, with no site. Each row with a non-empty XLOT becomes a
        /// Batch carrying its sublot, its optional expiry date and this item, and no table gives an
        /// empty list.
        /// </summary>
        public virtual List<Batch> GetLots()
        {

            List<Batch> listLots = new List<Batch>();

            SubProgSimpleParams lParameters = new SubProgSimpleParams();
            lParameters.Set("XITMREF", m_Code);
            WebService lBarSetService = new WebService("XLISLOTITM", lParameters);
            VerticalApp.WebServiceServerManager.Execute(lBarSetService);
            X3Table lTable = lBarSetService.GetTable();


            if (lTable != null)
            {
                foreach (X3TableLine lLine in lTable.Lines)
                {
                    string lLot = lLine.Get("XLOT");
                    DateTime? lExpiryDate = lLine.GetDate("XSHLDAT");
                    string lSubLot = lLine.Get("XSLOT");
                    if (lLot != "")
                        listLots.Add(BatchFactory.New(lLot, lSubLot, lExpiryDate, this));
                }
            }
            return listLots;
        }


        public virtual List<string> GetUnits()
        {
            return GetUnits(false);
        }


        /// <summary>
        /// Reloads details for User.Current.Site when the stock unit is missing or pForceReload is
        /// true. The | operator evaluates both operands but gives the same result here as ||.
        /// </summary>
        public virtual List<string> GetUnits(bool pForceReload)
        {
            List<string> unitList = new List<string>();

            if (m_UniteStock==null | pForceReload)
            {
                GetDetailArticle(User.Current.Site);
            }

     
            // The stock unit always comes first, as a bare code.
            unitList.Add(m_UniteStock.Code);

            foreach (string lCode in m_UnitesConditionnement.Keys)
            {
               // Packaging units equal to the stock unit are skipped. Others are written as code =
               // coefficient stock code, so a unit CAR with coefficient 12 over stock unit UN
               // gives "CAR = 12 UN".
               if (m_UnitesConditionnement[lCode].Code != m_UniteStock.Code)
               {
                    unitList.Add(m_UnitesConditionnement[lCode].Code + " = " + m_UnitesConditionnement[lCode].Coefficient.ToString() + " " + m_UniteStock.Code);
               }
            }

            return unitList;
        }
    }
}
