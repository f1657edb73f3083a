/*
 * Declares unit handling: converting a decimal quantity from one unit to another, and checking a
 * quantity against a unit.
 */
using com.jallarel.dotnet.stocksrf.models;

namespace com.jallarel.dotnet.stocksrf.services.interfaces
{
    public interface IUnitService
    {
        decimal ConvertQuantity(decimal quantity, Unit originUnit, Unit destinationUnit);
        bool IsQuantityCongruentToUnit(decimal quantity, Unit unit);
    }
}
