namespace com.jallarel.dotnet.stocksrf.viewmodels.validation
{
    /// <summary>
    /// Fails on null, and on an empty string.
    /// </summary>
    public class IsNotNullOrEmptyRule<T> : IValidationRule<T>
    {
        public string ValidationMessage { get; set; }

        public bool Check(T value)
        {
            return value != null && !(value is string text && text.Length == 0);
        }
    }
}
