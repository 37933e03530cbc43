// Stands for the phone's storage: the app's private data folder is a folder on this machine.
using Microsoft.Maui.Storage;

namespace PhoneHost;

class AppDataFolder(string folder) : IFileSystem
{
    public string AppDataDirectory { get; } = Directory.CreateDirectory(folder).FullName;

    public string CacheDirectory => throw new NotSupportedException();

    public Task<Stream> OpenAppPackageFileAsync(string filename) => throw new NotSupportedException();

    public Task<bool> AppPackageFileExistsAsync(string filename) => throw new NotSupportedException();
}
