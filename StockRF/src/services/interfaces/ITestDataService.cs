/*
 * Declares an asynchronous data fetch that returns a Task, plus a synchronous test print.
 */
using System.Threading.Tasks;

namespace com.jallarel.dotnet.stocksrf.services.interfaces
{
    public interface ITestDataService
    {
        Task getData();

        void PrintTest();
    }
}
