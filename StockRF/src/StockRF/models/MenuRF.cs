/*
 * Declares an empty menu type that has only a parameterless constructor and holds no state.
 */
using com.jallarel.dotnet.stocksrf.models;

namespace StockRF.models
{
    public class MenuRF
    {
        public MenuRF()
        { }
    }
}
