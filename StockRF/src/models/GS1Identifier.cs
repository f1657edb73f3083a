/*
 * Holds a decoded GS1 value together with its identifier type and an optional field name.
 * GS1IdentifierType exposes one named static property per identifier kind, and each property
 * fetches its instance from GS1IdentifierTypeFactory by numeric code.
 */
using com.jallarel.dotnet.stocksrf.models.factories;

namespace com.jallarel.dotnet.stocksrf.models
{
    public class GS1Identifier
    {
        public GS1IdentifierType Type { get; set; }
        public string Value { get; set; }
        public string FieldName { get; set; }

        /// <summary>
        /// Chains to the three-argument constructor and passes string.Empty as the field name, so
        /// FieldName is not null when this overload is used.
        /// </summary>
        public GS1Identifier(GS1IdentifierType type, string value) : this(type, value, string.Empty)
        {
        }

        public GS1Identifier(GS1IdentifierType type, string value, string fieldName)
        {
            Type = type;
            Value = value;
            FieldName = fieldName;
        }
    }

    public class GS1IdentifierType : MenuLocal
    {
        /// <summary>
        /// Every read of these properties calls the factory again, because nothing here caches the
        /// result. The codes run from 2 through 13 in declaration order.
        /// </summary>
        public static GS1IdentifierType SSCC => GS1IdentifierTypeFactory.Get(2);
        public static GS1IdentifierType Batch => GS1IdentifierTypeFactory.Get(3);
        public static GS1IdentifierType EANItem => GS1IdentifierTypeFactory.Get(4);
        public static GS1IdentifierType GTIN => GS1IdentifierTypeFactory.Get(5);
        public static GS1IdentifierType ItemCode => GS1IdentifierTypeFactory.Get(6);
        public static GS1IdentifierType Specific => GS1IdentifierTypeFactory.Get(7);
        public static GS1IdentifierType BestBeforeDate => GS1IdentifierTypeFactory.Get(8);
        public static GS1IdentifierType ExpirationDate => GS1IdentifierTypeFactory.Get(9);
        public static GS1IdentifierType NetWeight => GS1IdentifierTypeFactory.Get(10);
        public static GS1IdentifierType ProductNumber => GS1IdentifierTypeFactory.Get(11);
        public static GS1IdentifierType Serial => GS1IdentifierTypeFactory.Get(12);
        public static GS1IdentifierType Identifiant2 => GS1IdentifierTypeFactory.Get(13);

        /// <summary>
        /// Hands the code and the name to the MenuLocal base constructor.
        /// </summary>
        public GS1IdentifierType(int code, string name) : base(code, name)
        {
        }
    }
}
