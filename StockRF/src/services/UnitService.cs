/*
 * Converts quantities between units through their coefficients, and checks whether a quantity fits
 * a unit's decimal places.
 */
using System;
using com.jallarel.dotnet.stocksrf.models;

namespace com.jallarel.dotnet.stocksrf.services
{
    public class UnitService : com.jallarel.dotnet.stocksrf.services.interfaces.IUnitService
    {
        public UnitService()
            : base()
        { }

        /// <summary>
        /// Example: 3 in a unit with coefficient 12, converted to a unit with coefficient 4, gives
        /// 3 * 12 / 4 = 9. A zero quantity, a null unit, a zero target coefficient or the same unit
        /// code returns the quantity unchanged.
        /// </summary>
        public virtual decimal ConvertQuantity(decimal quantity, Unit originUnit, Unit destinationUnit)
        {
            if (!quantity.Equals(decimal.Zero)
                && originUnit != null
                && destinationUnit != null 
                && !destinationUnit.Coefficient.Equals(decimal.Zero)
                && !originUnit.Code.Equals(destinationUnit.Code))
            {
                return quantity * originUnit.Coefficient / destinationUnit.Coefficient;
            }

            return quantity;
        }

        /// <summary>
        /// With 2 decimal places, 1.25 scales to 125 and passes, while 1.255 scales to 125.5 and
        /// fails.
        /// </summary>
        public virtual bool IsQuantityCongruentToUnit(decimal quantity, Unit unit)
        {
            int nbDecimals = Convert.ToInt32(Math.Pow(10, unit.DecimalPlaces));
            decimal value = quantity * nbDecimals;

            return value.Equals(Math.Floor(value));
        }
    }
}
