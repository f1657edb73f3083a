namespace com.jallarel.dotnet.stocksrf.viewmodels.validation
{
    /// <summary>
    /// Declares the property 'IsValid' that retrieves whether the validator is valid.
    /// </summary>
    public interface IValidity
    {
        /// <summary>
        /// Settable so the validator can store the outcome of its last check.
        /// </summary>
        bool IsValid { get; set; }
    }
}
