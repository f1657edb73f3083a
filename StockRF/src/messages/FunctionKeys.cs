/*
 * Names of the function keys F1 to F4 as plain strings.
 */
namespace com.jallarel.dotnet.stocksrf.messages
{
    public class FunctionKeys
    {
        public static string F1 = "F1";
        public static string F2 = "F2";
        public static string F3 = "F3";
        public static string F4 = "F4";
    }
}
