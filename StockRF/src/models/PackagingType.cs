using com.jallarel.dotnet.stocksrf.models.factories;

namespace com.jallarel.dotnet.stocksrf.models
{
    public class PackagingType : MenuLocal
    {
        /// <summary>
        /// Looked up in the local menu 13746 on each read: 1 packing, 2 overpacking.
        /// </summary>
        public static PackagingType Packing => PackagingTypeFactory.Get(1);
        public static PackagingType Overpacking => PackagingTypeFactory.Get(2);

        public PackagingType(int code, string name) : base(code, name)
        {
        }
    }
}
