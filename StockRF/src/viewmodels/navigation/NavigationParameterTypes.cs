/*
 * Holds "id" as a shared name for navigation parameters.
 */
namespace com.jallarel.dotnet.stocksrf.viewmodels.navigation {
    public static class NavigationParameterTypes {
        public static string Id = "id";
    }
}
