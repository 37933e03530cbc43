using System.Text.Json;
using WelleMex.DBHelpers;
using WelleMex.Models;

namespace WelleMex;

public partial class NotCleanedSubmit : ContentPage
{
    /// <summary>
    /// Held statically, so every instance of the page shares one list, and each new page replaces
    /// it. Only the first element is ever shown or sent.
    /// </summary>
    private static List<Inspection> toSubmit = new List<Inspection>();

    public static AppRepository AppRepo { get; private set; }

    public NotCleanedSubmit()
    {
        InitializeComponent();
        // The static repository is replaced each time the page is constructed; the list is then
        // loaded for the current cleaning ID.
        AppRepo = new AppRepository(Globals.dbPathApp);
        toSubmit = AppRepo.GetCurrentInspection(Globals.cleaningID);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // The upload indicators and home button are reset on every appearance. With an empty list
        // the fields stay blank and submitting does nothing.
        uploadLabel.IsVisible = false;
        uploadAI.IsVisible = false;
        uploadAI.IsRunning = false;
        homeBtn.IsVisible = false;
        if (toSubmit.Count == 0)
        {
            return;
        }
        StoreNumber.Text = toSubmit[0].store;
        Interceptor.Text = toSubmit[0].trapNumber;
        Successful.Text = toSubmit[0].cleaned;
        Reason.Text = toSubmit[0].cleanedReason;
        Acquired.Text = toSubmit[0].imageData.Length > 0 ? "Yes" : "No";
        // The platform is stamped here, so the JSON sent on submit carries it only after the page
        // has appeared.
        toSubmit[0].platform = DeviceInfo.Current.Platform.ToString().Trim();
    }

    private async void OnsubmitClicked(object sender, EventArgs e)
    {
        if (toSubmit.Count > 0)
        {
            uploadLabel.IsVisible = true;
            uploadAI.IsVisible = true;
            uploadAI.IsRunning = true;
            // Only the first inspection is serialized and posted.
            int result = await SubmitInspection(JsonSerializer.Serialize(toSubmit[0]));
            uploadLabel.IsVisible = false;
            uploadAI.IsVisible = false;
            uploadAI.IsRunning = false;
            // A result of 1 means the server replied "1". A non-success status gives 0, and an
            // exception gives -1. Any other number is also shown as a failure.
            if (result == 1)
            {
                homeBtn.IsVisible = true;
                // The submit button is hidden only on success, so a failed upload can be retried.
                submitBtn.IsVisible = false;
                await DisplayAlert("Update", "Update Successful", "OK");
            }
            else
            {
                await DisplayAlert("Update", "Update Failed", "OK");
                homeBtn.IsVisible = true;
            }
        }
    }


    private static async Task<int> SubmitInspection(string json)
    {
        try
        {
            using var client = new HttpClient();
            var url = Globals.ServiceUrl("https://inspections-api.example/api/inspection/dataupload");
            var data = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
            var response = await client.PostAsync(url, data);

            if (response.IsSuccessStatusCode)
            {
                var responseContent = await response.Content.ReadAsStringAsync();
                // A body that is not an integer makes int.Parse throw, and the catch below turns
                // that into -1.
                return int.Parse(responseContent);
            }
            else
            {
                return 0;
            }
        }
        catch (Exception)
        {
            return -1;
        }
    }

    private async void OnhomeClicked(object sender, EventArgs e)
    {
        // Removes every page between the root and the top, so the single PopAsync afterwards lands
        // on the start page; stopping at two pages keeps the root and the current page.
        while (Navigation.NavigationStack.Count > 2)
        {
            Navigation.RemovePage(Navigation.NavigationStack[1]);
        }

        await Navigation.PopAsync();
    }
}
