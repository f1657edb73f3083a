namespace com.jallarel.dotnet.stocksrf.models.interfaces
{
    /// <summary>
    /// A document line whose stock can be shown (XVISUSTK).
    /// </summary>
    public interface IStockConsultable
    {
        Item Item { get; }
        string DocumentCode { get; }
        int DocumentLine { get; }
    }
}
