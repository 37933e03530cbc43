using CommunityToolkit.Maui;

namespace WelleMex;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit();

        // Points the inspection services at another host, such as a local replacement.
        Globals.apiBaseUrl = Environment.GetEnvironmentVariable("INSPECTION_API_URL") ?? Globals.apiBaseUrl;

        return builder.Build();
    }
}
