namespace com.jallarel.dotnet.stocksrf.viewmodels.validation
{
    /// <summary>
    /// Contravariant in T, so a rule for a base type can check values of a derived type.
    /// </summary>
    public interface IValidationRule<in T>
    {
        /// <summary>
        /// The validation message that is displayed to the user when the rule does not match the value.
        /// </summary>
        string ValidationMessage { get; set; }

        /// <summary>
        /// Tests the value against the rule.
        /// </summary>
        /// <param name="value">The value that is to be tested against the rule.</param>
        /// <returns>True if the value matches the rule else false.</returns>
        bool Check(T value);
    }
}
