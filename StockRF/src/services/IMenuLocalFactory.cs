using com.jallarel.dotnet.stocksrf.models;

namespace com.jallarel.dotnet.stocksrf.services
{
    /// <summary>
    /// A factory of local-menu values, filled by MenuLocalService.GetMenuLocalValues.
    /// </summary>
    public interface IMenuLocalFactory
    {
        /// <summary>
        /// The X3 local menu number (XMENULOC).
        /// </summary>
        int MenuLocal { get; }
        MenuLocal CreateNew(int pCode, string pDescription);
    }
}
