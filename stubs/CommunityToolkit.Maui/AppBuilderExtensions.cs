// Stand-in for the toolkit's start-up extension: the toolkit itself is not served here.
// Calling it loads this assembly, so MAUI's run-time XAML loader finds the toolkit xmlns.
namespace CommunityToolkit.Maui;

public static class AppBuilderExtensions
{
    public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
}
