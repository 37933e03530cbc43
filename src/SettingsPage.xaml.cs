/*
 * Lets the user enter a name and pin, prefilled from Globals, then either check them against a
 * remote validation service or save them to the app database and Globals. Validation lowercases
 * and trims the name, trims the pin, URL-encodes both and posts them as JSON. The reply is sorted
 * into valid, not valid or error alerts while a busy indicator shows. Saving runs the repository
 * update on a background thread and leaves the page only when exactly one row is reported updated.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using WelleMex.DBHelpers;

namespace WelleMex;

public partial class SettingsPage : ContentPage
{
    /// <summary>
    /// Static, so every new SettingsPage replaces the repository that the update handler later
    /// reads from a worker thread.
    /// </summary>
    public static AppRepository AppRepo { get; private set; }
    public SettingsPage()
    {
        InitializeComponent();
        
        AppRepo = new AppRepository(Globals.dbPathApp);    
        username.Text = Globals.username;
        pin.Text = Globals.pin;

    }
    protected override void OnAppearing()
    {
        base.OnAppearing();

        // The indicator and its label start hidden each time the page shows and are shown only
        // while a validation request is running.
        validateAI.IsVisible = false;
        validateLabel.IsVisible = false;
    }
    private async void OnValidateClicked(object sender, EventArgs e)
    {
        if (string.IsNullOrEmpty(username.Text) || string.IsNullOrEmpty(pin.Text))
        {
            Dispatcher.Dispatch(async () =>
            {
                await DisplayAlert("Validate", "Please enter a Name and Pin", "OK");
            });

        }
        else
        {
            validateAI.IsVisible = true;
            validateLabel.IsVisible = true;
            validateAI.IsRunning = true;

            // Input "  Ana " becomes "ana" before encoding, so the service sees the same name
            // whatever casing was typed.
            string strName = System.Web.HttpUtility.UrlEncode(username.Text.ToLower().Trim());
            string strPin = System.Web.HttpUtility.UrlEncode(pin.Text.Trim());

            string result = await ValidateNamePin(strName, strPin);

            validateAI.IsVisible = false;
            validateLabel.IsVisible = false;
            validateAI.IsRunning = false;

            // "1" and "0" are the reply strings the page understands; any other string, such as an
            // exception message returned by ValidateNamePin, is shown as the error text.
            if (result == "1")
            {
                Dispatcher.Dispatch(async () =>
                {
                    await DisplayAlert("Valid", "Username and Pin are Valid", "OK");
                });
            }
            else if (result == "0")
            {
                Dispatcher.Dispatch(async () =>
                {
                    await DisplayAlert("Not Valid", "Username and Pin are NOT Valid", "OK");
                });
            }
            else
            {
                Dispatcher.Dispatch(async () =>
                {
                    await DisplayAlert("Error", result, "OK");
                });
            }

        }


    }
    /// <summary>
    /// Returns the response body on a success status, "0" on any non-success status and the
    /// exception message if anything throws, so callers never see an exception from here.
    /// </summary>
    public static async Task<string> ValidateNamePin(string strName, string strPin)
    {
        try
        {
            using HttpClient httpClient = new HttpClient();
            string url = Globals.ServiceUrl("https://validation-service.example/api/user/validate");

            var jsonObject = new JsonObject();
            jsonObject.Add("name", strName);
            jsonObject.Add("pin", strPin);

            // The caller's URL-encoded values go into the JSON unchanged.
            var jsonContent = new StringContent(jsonObject.ToString(), Encoding.UTF8, "application/json");

           
            HttpResponseMessage httpResponse = await httpClient.PostAsync(url, jsonContent);
            if (httpResponse.IsSuccessStatusCode)
            {

                return await httpResponse.Content.ReadAsStringAsync();

            }
            else
            {
                return "0";
            }
        }
        catch (Exception ex)
        {
            return ex.Message;
        }
    }
    private async void OnUpdateClicked(object sender, EventArgs e)
    {

        if (string.IsNullOrEmpty(username.Text) || string.IsNullOrEmpty(pin.Text))
        {
            await DisplayAlert("Update", "Please enter a Name and Pin", "OK");

        }
        else
        {
            string strName = username.Text.ToLower().Trim();
            string strPin = pin.Text.Trim();

            int updated = 0;

            username.IsEnabled = false;
            username.IsEnabled = true;

            pin.IsEnabled = false;
            pin.IsEnabled = true;

            await Task.Run(() =>
            {
                 // Globals are set to the new name and pin after the update call, whatever count
                 // it returns.
                 updated = AppRepo.UpdateCurrentUser(strName, strPin);
                Globals.username = strName;
                Globals.pin = strPin;
            });
            // Only a count of exactly 1 means success; 0 or any other count gives the failure
            // alert and the page stays open.
            if (updated == 1)
            {
                await DisplayAlert("Update", "Update Successful", "OK");
                await Navigation.PopAsync();
            }
            else
            {
                await DisplayAlert("Update", "Update Failed", "OK");
            }
        }
    }
}
