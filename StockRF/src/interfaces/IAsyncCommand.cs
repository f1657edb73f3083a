/*
 * Marker interfaces over ICommand that add no members.
 */
using System.Windows.Input;

namespace com.jallarel.dotnet.stocksrf.interfaces
{
    public interface IAsyncCommand : ICommand
    {
    }

    public interface IAsyncCommand<T> : ICommand
    {
    }
}
