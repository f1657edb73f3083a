namespace com.jallarel.dotnet.stocksrf.models
{
    public class DocumentX3Type : MenuLocal
    {
        /// <summary>
        /// The local menu 701 gives only a label, which serves as the abbreviation (XABREV).
        /// </summary>
        public virtual string Abbreviation => Name;

        public DocumentX3Type(int code, string name) : base(code, name)
        {
        }
    }
}
