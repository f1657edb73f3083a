/*
 * Awaits a task inside an async void extension so callers needn't await it; any exception goes to
 * the optional handler, or is dropped without one.
 */
using System;
using System.Threading.Tasks;

namespace com.jallarel.dotnet.stocksrf.utils
{
    public static class TaskUtilities
    {
        public static async void FireAndForgetSafeAsync(this Task task, IErrorHandler handler = null)
        {
            try
            {
                await task;
            }
            catch (Exception ex)
            {
                handler?.HandleError(ex);
            }
        }
    }
}
