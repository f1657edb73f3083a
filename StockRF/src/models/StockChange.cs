/*
 * Empty class with only a parameterless constructor and no data or behaviour.
 */
namespace com.jallarel.dotnet.stocksrf.models
{
    public class StockChange
    {
        public StockChange() { }
    }
}
