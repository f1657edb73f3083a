using System;
using System.Collections.Generic;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stockrf.webservices.exceptions;
using com.jallarel.dotnet.stocksrf.translations;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    /// <summary>
    /// Unit lookup backed by a list loaded from XUNITS on first use and kept for the life of the
    /// factory instance.
    /// </summary>
    public class UnitFactory
    {
        /// <summary>
        ///     Current unit factory.
        /// </summary>
        private static UnitFactory m_CurrentFactory = new UnitFactory();

        /// <summary>
        ///     List of units.
        /// </summary>
        protected Dictionary<string, Unit> m_Units;

        /// <summary>
        ///     Change the current implementation.
        /// </summary>
        /// <param name="pNewFactory">New factory to set up.</param>
        public static void ChangeImplementation(UnitFactory pNewFactory)
        {
            if (pNewFactory != null)
            {
                m_CurrentFactory = pNewFactory;
            }
            else
            {
                throw new ArgumentNullException();
            }
        }

        /// <summary>
        ///     Get a unit.
        /// </summary>
        /// <param name="pCode">Unit code.</param>
        /// <returns>The corresponding unit.</returns>
        public static Unit Get(string pCode)
        {
            return m_CurrentFactory.GetUnit(pCode);
        }

        /// <summary>
        ///     Get a unit.
        /// </summary>
        /// <param name="pCode">Unit code.</param>
        /// <param name="pCoefficient">Unit coefficient.</param>
        /// <returns>The corresponding unit with the corresponding coefficient.</returns>
        public static Unit Get(string pCode, decimal pCoefficient)
        {
            return m_CurrentFactory.GetUnit(pCode, pCoefficient);
        }

        public static Unit Get(string pCode, decimal pCoefficient, bool pAlterableCoefficient)
        {
            return m_CurrentFactory.GetUnit(pCode, pCoefficient, pAlterableCoefficient);
        }

        public static Dictionary<string, Unit> List()
        {
            return m_CurrentFactory.GetList();
        }

        /// <summary>
        ///     Get a unit.
        /// </summary>
        /// <param name="pCode">Unit code.</param>
        /// <returns>The unit corresponding to the current unit code.</returns>
        protected virtual Unit GetUnit(string pCode)
        {
            // Unknown codes give null rather than throwing; a null code makes ContainsKey throw
            // ArgumentNullException.
            return GetList().ContainsKey(pCode) ? GetList()[pCode] : null;
        }

        /// <summary>
        ///     Get a corresponding unit.
        /// </summary>
        /// <param name="pCode">Unit code.</param>
        /// <param name="pCoefficient">Unit coefficient.</param>
        /// <returns>Corresponding unit.</returns>
        protected virtual Unit GetUnit(string pCode, decimal pCoefficient)
        {
            // Returns a new copy carrying the given coefficient, so the cached unit is never
            // changed.
            if (GetList().ContainsKey(pCode))
            {
                Unit source = GetList()[pCode];

                return new Unit(source.Code, source.Designation, source.Type, source.TypeConditionnement,
                                source.DecimalPlaces, pCoefficient);
            }

            return null;
        }

        protected virtual Unit GetUnit(string pCode, decimal pCoefficient, bool pAlterableCoefficient)
        {
            if (GetList().ContainsKey(pCode))
            {
                Unit source = GetList()[pCode];

                return new Unit(source.Code, source.Designation, source.Type, source.TypeConditionnement,
                                source.DecimalPlaces, pCoefficient, pAlterableCoefficient);
            }

            return null;
        }

        /// <summary>
        ///     Create a new unit.
        /// </summary>
        /// <param name="pCode">Unit code.</param>
        /// <param name="pDesignation">Unit designation.</param>
        /// <param name="pType">Unit type.</param>
        /// <param name="pTypeConditionnement">Packaging type.</param>
        /// <param name="pDecimalPlaces">Number of decimals.</param>
        /// <returns>New unit.</returns>
        protected virtual Unit CreateNew(string pCode, string pDesignation, int pType, int pTypeConditionnement,
                                         int pDecimalPlaces)
        {
            return new Unit(pCode, pDesignation, pType, pTypeConditionnement, pDecimalPlaces);
        }

        /// <summary>
        ///     Get the list of units.
        /// </summary>
        /// <returns>List of units.</returns>
        protected virtual Dictionary<string, Unit> GetList()
        {
            // Loaded once per factory instance; replacing the factory starts a new cache.
            if (m_Units != null)
            {
                return m_Units;
            }

            // The list is built locally and only kept once fully loaded, so if the web service
            // fails later calls retry.
            var units = new Dictionary<string, Unit>();
            var parameters = new SubProgSimpleParams();

            var wws = new WebService("XUNITS", parameters);
            VerticalApp.WebServiceServerManager.Execute(wws);

            X3Table table = wws.GetTable();

            if (table != null)
            {
                foreach (X3TableLine line in table.Lines)
                {
                    // Created through m_CurrentFactory, not this instance, so an overridden
                    // CreateNew on the current factory applies.
                    Unit tmpUnit = m_CurrentFactory.CreateNew(line.Get("XUNIT"), line.Get("XUNITDES"), line.GetInt32("XTYPE"),
                                                              line.GetInt32("XTYPCOND"), line.GetInt32("XNBDECIM"));
                    // A duplicate unit code from the server throws ArgumentException and nothing
                    // is kept.
                    units.Add(tmpUnit.Code, tmpUnit);
                }

                m_Units = units;
            }

            return units;
        }
    }
}
