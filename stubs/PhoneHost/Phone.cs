// Stands for the phone that hosts the app: it starts the app as the platform does, gives its
// pages headless handlers, shows alerts and answers them, and drives the screen from commands.
using System.Reflection;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Media;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Storage;

namespace PhoneHost;

public class Phone
{
    public record Alert(string Title, string Message, string Accept, string Cancel, TaskCompletionSource<bool> Answer);

    readonly List<Alert> alerts = new();
    HeadlessContext context;
    Window window;

    public Phone(string dataFolder, string location, string photoFile)
    {
        UiThread.Current.Enter();
        typeof(FileSystem).GetMethod("SetCurrent", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, [new AppDataFolder(dataFolder)]);
        typeof(Geolocation).GetMethod("SetDefault", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, [new GpsReceiver(location)]);
        typeof(MediaPicker).GetMethod("SetDefault", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, [new Camera(photoFile)]);
        ImagePlatform.Patch();
        DependencyService.RegisterSingleton<IFontNamedSizeService>(new FontSizes());
    }

    public NavigationPage Navigation => (NavigationPage)window.Page;

    public Page CurrentPage => Navigation.CurrentPage;

    /// <summary>The alert on top, the one that `answer` answers; null when none is open.</summary>
    public Alert OpenAlert => alerts.FirstOrDefault();

    /// <summary>Starts the app as the platform does and shows its first page.</summary>
    public string Start()
    {
        var services = new ServiceCollection();
        // A DisplayAlert call only queues an Alert and returns its task, which stays unfinished
        // until an answer command settles it; on a phone the platform would show a native dialog
        // instead.
        services.AddKeyedSingleton<Func<Page, AlertArguments, Task<bool>>>("Microsoft.Maui.Controls.DisplayAlert", (_, _) => ShowAlert);
        context = new HeadlessContext(services.BuildServiceProvider(), stack => { foreach (var page in stack) GiveHandlers((Element)page); });

        var app = WelleMex.MauiProgram.CreateMauiApp().Services.GetRequiredService<IApplication>();
        window = (Window)app.CreateWindow(new ActivationState(context));
        window.ToHandler(context);
        GiveHandlers(window.Page);
        ((IWindow)window).Created();
        ((IWindow)window).Activated();
        UiThread.Current.RunUntilIdle();
        return Screen();
    }

    Task<bool> ShowAlert(Page page, AlertArguments arguments)
    {
        var alert = new Alert(arguments.Title, arguments.Message, arguments.Accept, arguments.Cancel, new TaskCompletionSource<bool>());
        alerts.Add(alert);
        return alert.Answer.Task;
    }

    void GiveHandlers(Element root)
    {
        foreach (var element in new[] { root }.Concat(((IVisualTreeElement)root).GetVisualTreeDescendants()))
        {
            if (element is VisualElement view && view.Handler == null)
                view.ToHandler(context);
        }
    }

    /// <summary>The elements of the shown page that have an x:Name, by that name.</summary>
    public Dictionary<string, Element> Named()
    {
        var page = CurrentPage;
        return page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
            .Where(field => typeof(Element).IsAssignableFrom(field.FieldType) && field.GetValue(page) != null)
            .ToDictionary(field => field.Name, field => (Element)field.GetValue(page));
    }

    public T Find<T>(string name) where T : Element => Named().TryGetValue(name, out var element) ? element as T : null;

    /// <summary>Runs one typed command, then the app's queued work, and returns the screen.</summary>
    public string Do(string command)
    {
        var words = command.Trim().Split(' ', 2);
        var verb = words[0];
        var rest = words.Length > 1 ? words[1] : "";
        var name = rest.Split(' ', 2)[0];
        var element = Find<Element>(name);
        string said = null;
        switch (verb)
        {
            case "show":
                break;
            case "answer":
                said = Answer(rest);
                break;
            case "type" or "tap" or "focus" or "unfocus" or "back" when OpenAlert != null:
                said = "an alert is open: answer it first";
                break;
            case "type" or "tap" or "focus" or "unfocus" when element == null:
                said = $"no element named '{name}' on this page";
                break;
            case "back":
                // The page gets the back press first, and only a stack deeper than one is popped;
                // at the root page nothing happens, where a phone's back button would leave the
                // app.
                if (!CurrentPage.SendBackButtonPressed() && Navigation.Navigation.NavigationStack.Count > 1)
                    Navigation.PopAsync();
                break;
            case "type" when element is InputView input:
                input.Text = rest.Length > name.Length ? rest[(name.Length + 1)..] : "";
                break;
            case "tap" when element is Button button:
                ((IButtonController)button).SendClicked();
                break;
            case "tap" when element is RadioButton radio:
                if (radio.IsEnabled)
                    radio.IsChecked = true;
                break;
            case "tap" when element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                    typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tap, [view, null]);
                break;
            case "focus" or "unfocus" when element is VisualElement visual:
                ((IView)visual).IsFocused = verb == "focus";
                break;
            case "type" or "tap" or "focus" or "unfocus":
                said = $"'{name}' can't take '{verb}'";
                break;
            default:
                said = $"unknown command '{verb}': show, type NAME TEXT, tap NAME, focus NAME, unfocus NAME, answer TEXT, back";
                break;
        }
        UiThread.Current.RunUntilIdle();
        return (said == null ? "" : said + "\n") + Screen();
    }

    string Answer(string button)
    {
        var alert = OpenAlert;
        if (alert == null)
            return "no alert is open";
        if (!string.Equals(button, alert.Accept, StringComparison.OrdinalIgnoreCase) && !string.Equals(button, alert.Cancel, StringComparison.OrdinalIgnoreCase))
            return $"the alert has no button '{button}'";
        alerts.Remove(alert);
        alert.Answer.SetResult(string.Equals(button, alert.Accept, StringComparison.OrdinalIgnoreCase));
        return null;
    }

    /// <summary>The shown page's visible labels, entries, editors, buttons, radio buttons and images, then the open alert.</summary>
    public string Screen()
    {
        var page = CurrentPage;
        var names = Named().ToDictionary(pair => pair.Value, pair => pair.Key);
        var screen = new StringBuilder($"== {page.GetType().Name} \"{page.Title}\"\n");
        foreach (var element in ((IVisualTreeElement)page).GetVisualTreeDescendants().OfType<VisualElement>())
        {
            if (!Shown(element))
                continue;
            var name = names.TryGetValue(element, out var found) ? " " + found : "";
            var enabled = element.IsEnabled ? "" : " (disabled)";
            var line = element switch
            {
                Label label => $"Label{name}: {label.Text}",
                Entry entry => $"Entry{name}: [{entry.Text}]{enabled}{Colour(entry.TextColor)}",
                Editor editor => $"Editor{name}: [{editor.Text}]{enabled}{(editor.IsFocused ? " (focused)" : "")}",
                Button button => $"Button{name}: <{button.Text}>{enabled}",
                RadioButton radio => $"RadioButton{name}: ({(radio.IsChecked ? "x" : " ")}) {radio.Content ?? radio.Value}{enabled}",
                Image => $"Image{name}: shown",
                _ => null,
            };
            if (line != null)
                screen.AppendLine("  " + line.Replace("\n", " / "));
        }
        if (OpenAlert is { } alert)
            screen.AppendLine($"-- ALERT {alert.Title}: {alert.Message.Replace("\n", " / ")} [{string.Join("] [", new[] { alert.Accept, alert.Cancel }.Where(b => b != null))}]");
        return screen.ToString();
    }

    static string Colour(Color color) =>
        typeof(Colors).GetFields().FirstOrDefault(field => field.GetValue(null).Equals(color)) is { } named ? $" ({named.Name.ToLower()})" : "";

    /// <summary>Visible with all its parents; a radio button's own parts are shown with it.</summary>
    static bool Shown(VisualElement element)
    {
        for (Element e = element; e != null && e is not Page; e = e.Parent)
        {
            if (e is VisualElement visual && !visual.IsVisible || e != element && e is RadioButton)
                return false;
        }
        return true;
    }

    class FontSizes : IFontNamedSizeService
    {
        /// <summary>
        /// Sizes here are fixed and targetElementType and useOldSizes are ignored, unlike MAUI's
        /// platform services, which size text for the platform and element type.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 12,
            NamedSize.Medium => 16,
            NamedSize.Large => 20,
            _ => 14,
        };
    }
}
