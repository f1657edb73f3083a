/*
 * Wraps any value with a settable selection flag; both start at their defaults.
 */
namespace com.jallarel.dotnet.stocksrf.models
{
    public class SelectableElement<T>
    {
        public virtual bool IsSelected { get; set; }
        public virtual T Element { get; set; }

        public SelectableElement() { }
    }
}
