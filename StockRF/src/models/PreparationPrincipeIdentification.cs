/*
 * A MenuLocal subtype that adds only a distinct type, constructed from code and name.
 */
namespace com.jallarel.dotnet.stocksrf.models
{
    public class PreparationPrincipeIdentification : MenuLocal
    {
        public PreparationPrincipeIdentification(int code, string name) : base(code, name)
        {
        }
    }
}
