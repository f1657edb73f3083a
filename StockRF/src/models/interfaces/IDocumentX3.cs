namespace com.jallarel.dotnet.stocksrf.models.interfaces
{
    public interface IDocumentX3
    {
        /// <summary>
        /// The document number.
        /// </summary>
        string Code { get; set; }

        DocumentX3Type Type { get; set; }

        /// <summary>
        /// Type abbreviation followed by the number.
        /// </summary>
        string Symbol { get; }

        /// <summary>
        /// Type abbreviation, a space, then the number (shown on the palletization pages).
        /// </summary>
        string Designation { get; }
    }
}
