// Stands for the phone's storage: the app's private data folder is a folder on this machine.
using Microsoft.Maui.Storage;

namespace PhoneHost;

class AppDataFolder(string folder) : IFileSystem
{
    public string AppDataDirectory { get; } = Directory.CreateDirectory(folder).FullName;

    public string CacheDirectory => Directory.CreateDirectory(Path.Combine(AppDataDirectory, "cache")).FullName;

    public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
}
