namespace com.jallarel.dotnet.stocksrf.services.interfaces
{
    /// <summary>
    /// Platform side of the application update: where to download, and installing the package.
    /// </summary>
    public interface IFileInstallService
    {
        string GetStorageFolderPath();
        void InstallUpgrade(string apkFile);
    }
}
