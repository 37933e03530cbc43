/*
 * Starts the inspection server once on a free local port, publishes its address through an
 * environment variable, and builds phones whose app database is recreated and seeded with a user.
 * The To methods chain scripted commands so a test can begin at a later screen. Other helpers read
 * labels, alerts and the stored inspection record, or post raw JSON to the server. Parallel tests
 * are disabled, and every phone shares one temp folder and the Globals database path.
 */
using System.Text;
using PhoneHost;
using WelleMex.DBHelpers;
using WelleMex.Models;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelleMex.Tests;

/// <summary>Starts the app on the phone stand-in against the inspection server replacement.</summary>
static class TestApp
{
    static readonly string Folder = Directory.CreateTempSubdirectory("wellemex-tests").FullName;
    static readonly string Photo = Path.Combine(AppContext.BaseDirectory, "sample-photo.png");
    /// <summary>
    /// Static initializers run in text order on first use of TestApp, so the server is running
    /// before any phone is built.
    /// </summary>
    static readonly string ServerUrl = StartServer();

    static string StartServer()
    {
        // Port 0 lets the OS choose the port, so the real address is only known after StartAsync.
        var server = InspectionServer.InspectionServer.Build(["--urls", "http://127.0.0.1:0"]);
        server.StartAsync().GetAwaiter().GetResult();
        Environment.SetEnvironmentVariable("INSPECTION_API_URL", server.Urls.First());
        return server.Urls.First();
    }

    /// <summary>A fresh install holding the given user, started from the main page.</summary>
    public static Phone Start(string user = "alex", string pin = "1234")
    {
        var phone = new Phone(Path.Combine(Folder, "data"), "43.25,-79.87", Photo);
        // Deleting the database makes each Start a fresh install; a null user leaves it with no
        // stored user.
        File.Delete(Globals.dbPathApp);
        if (user != null)
            new AppRepository(Globals.dbPathApp).UpdateCurrentUser(user, pin);
        phone.Start();
        return phone;
    }

    public static Phone Run(this Phone phone, params string[] commands)
    {
        foreach (var command in commands)
            phone.Do(command);
        return phone;
    }

    public static Phone ToCleaning(string store) => Start().Run("type store " + store, "tap StoreBtn", "answer Yes");

    public static Phone ToFog() => ToCleaning("42").Run("tap photoBtn", "tap fogBtn");

    public static Phone ToDeficiencies() => ToFog().Run("type fog 100", "tap repairsBtn");

    public static Phone ToRepairs() => ToDeficiencies().Run("tap submitBtn");

    public static string Text(this Phone phone, string name) => phone.Find<Label>(name).Text;

    public static string AlertMessage(this Phone phone) => phone.OpenAlert?.Message;

    public static Inspection Record(string cleaningID = null) =>
        new AppRepository(Globals.dbPathApp).GetCurrentInspection(cleaningID ?? Globals.cleaningID).SingleOrDefault();

    /// <summary>
    /// For store 42 and trap 1, this gives 42, then today's date as MMddyyyy, then 1.
    /// </summary>
    public static string CleaningID(string store, int trap) => $"{store}{DateTime.Now:MMddyyyy}{trap}";

    public static string Post(string route, string json)
    {
        using var client = new HttpClient();
        var response = client.PostAsync(ServerUrl + route, new StringContent(json, Encoding.UTF8, "application/json")).GetAwaiter().GetResult();
        return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
    }
}
