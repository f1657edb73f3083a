/*
 * A MenuLocal subtype adding only its own type, built from code and name.
 */
namespace com.jallarel.dotnet.stocksrf.models
{
    public class PreparationModeDeSaisie : MenuLocal
    {
        public PreparationModeDeSaisie(int code, string name) : base(code, name)
        {
        }
    }
}
