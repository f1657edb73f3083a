using com.jallarel.dotnet.stocksrf.models.interfaces;

namespace com.jallarel.dotnet.stocksrf.models
{
    /// <summary>
    /// A Document X3.
    /// </summary>
    public class DocumentX3 : IDocumentX3
    {
        /// <inheritdoc />
        public string Code { get; set; }

        /// <inheritdoc />
        public DocumentX3Type Type { get; set; }

        /// <inheritdoc />
        public string Symbol => Type.Abbreviation + Code;

        /// <inheritdoc />
        public string Designation => $"{Type.Abbreviation} {Code}";

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentX3"/> class.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <param name="type">The type.</param>
        public DocumentX3(string code, DocumentX3Type type)
        {
            // Symbol and Designation are computed on each read, so changing Code or Type later
            // changes both. A null Type makes them throw.
            Code = code;
            Type = type;
        }
    }
}
