/*
 * Empty class with only a parameterless constructor, so it carries no data.
 */
namespace com.jallarel.dotnet.stocksrf.models
{
    public class LocationChangeProposal
    {
        public LocationChangeProposal()
        {

        }
       
    }
}
