/*
 * Declares a view model for stock consultation that adds nothing to its base.
 */
using com.jallarel.dotnet.stocksrf.models;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    public class StockConsultationViewModel: BaseViewModel
    {
        public StockConsultationViewModel()
        {
        }
    }
}
