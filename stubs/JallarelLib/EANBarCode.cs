// Replacement of the app maker's bar code library (com.jallarel.dotnet.lib.xamarin.barcode, not in the tree):
// GS1 mod-10 check digit control of EAN-8, EAN-13, GTIN-14 and SSCC-18 codes.
using System.Linq;

namespace com.jallarel.dotnet.lib.xamarin.barcode
{
    public class EANBarCode
    {
        public enum Norme { NONE, Gencode }

        // Both normes take the same lengths: both callers check an EAN-128 code "00" (SSCC application identifier) + SSCC-18.
        public static bool Controle(Norme norme, string code)
        {
            if (code.Length == 20 && code.StartsWith("00")) code = code.Substring(2);
            if (!new[] { 8, 13, 14, 18 }.Contains(code.Length) || !code.All(c => c >= '0' && c <= '9')) return false;
            int sum = 0;
            for (int i = 0; i < code.Length - 1; i++)
                sum += (code[code.Length - 2 - i] - '0') * (i % 2 == 0 ? 3 : 1);
            return (10 - sum % 10) % 10 == code[code.Length - 1] - '0';
        }
    }
}
