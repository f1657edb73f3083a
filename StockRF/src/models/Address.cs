namespace com.jallarel.dotnet.stocksrf.models
{
    /// <summary>
    /// An adress.
    /// </summary>
    public class Address
    {
        /// <summary>
        /// The postal code.
        /// </summary>
        public virtual string PostalCode { get; set; }

        /// <summary>
        /// The city.
        /// </summary>
        public virtual string City { get; set; }

        /// <summary>
        /// The postal code and the city in a readable string.
        /// </summary>
        public virtual string PostalCodeCity
        {
            get
            {
                // A null part formats as empty, so PostalCode "75001" with a null City gives
                // "75001 " with a trailing space.
                return string.Format("{0} {1}", PostalCode, City);
            }
        }

        /// <summary>
        /// Initialize a new instance of the Adress class.
        /// </summary>
        /// <param name="postalCode">The postal code.</param>
        /// <param name="city">The city.</param>
        public Address(string postalCode, string city)
        {
            // Both values are stored as given, with no null or format check.
            PostalCode = postalCode;
            City = city;
        }
    }
}
