/*
 * Runs the start page. On construction and on each appearance it reads the saved user from the
 * local database, copies name and pin into Globals, and enables the store button only when exactly
 * one user row exists. Entering a store number posts it to the inspection service and shows the
 * returned store. After the user confirms, Globals gets the store data, the name and pin are
 * validated, and the cleaning page opens.
 */
using System;
using System.Net.Http;
using System.Text;
using WelleMex.DBHelpers;
using WelleMex.Models;
using Newtonsoft.Json;

namespace WelleMex;

public partial class MainPage : ContentPage
{
    public static StoresRepository StoresRepo { get; private set; }
    /// <summary>
    /// Static so other pages can reach the repository; it is assigned in the constructor, so it is
    /// null until a MainPage has been created.
    /// </summary>
    public static AppRepository AppRepo { get; private set; }

    public MainPage()
    {
        InitializeComponent();
        AppRepo = new AppRepository(Globals.dbPathApp);

        var existingUser = AppRepo.GetCurrentUser();

        // Exactly one saved user enables store lookup; zero rows or several rows leave the button
        // disabled and the labels red, pointing the user to settings.
        if (existingUser != null && existingUser.Count == 1)
        {
            Globals.username = existingUser[0].name.Trim();
            Globals.pin = existingUser[0].pin.Trim();

            StoreBtn.IsEnabled = true;
            StoreBtn.TextColor = Colors.Black;
            SettingsLabel.TextColor = Colors.Black;
        }
        else
        {
            StoreBtn.TextColor = Colors.Red;
            SettingsLabel.TextColor = Colors.Red;

            StoreBtn.IsEnabled = false;
        }
    }

    /// <summary>
    /// Repeats the constructor's user check so that a user saved in settings enables the button on
    /// return; it also clears the store entry each time.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        store.Text = "";

        var existingUser = AppRepo.GetCurrentUser();

        if (existingUser != null && existingUser.Count == 1)
        {
            Globals.username = existingUser[0].name.Trim();
            Globals.pin = existingUser[0].pin.Trim();

            StoreBtn.IsEnabled = true;
            StoreBtn.TextColor = Colors.Black;
            SettingsLabel.TextColor = Colors.Black;
        }
        else
        {
            StoreBtn.TextColor = Colors.Red;
            SettingsLabel.TextColor = Colors.Red;

            StoreBtn.IsEnabled = false;
        }
    }

    private async Task<bool> CheckPermissions()
    {
        var cameraStatus = await CheckPermissions<Permissions.Camera>();
        var writeStatus = await CheckPermissions<Permissions.StorageWrite>();

        // Limited counts as granted, so partial access passes; both camera and storage write must
        // pass for the result to be true.
        bool IsGranted(PermissionStatus status)
        {
            return status == PermissionStatus.Granted || status == PermissionStatus.Limited;
        }

        return IsGranted(cameraStatus) && IsGranted(writeStatus);
    }

    private async Task<PermissionStatus> CheckPermissions<TPermission>() where TPermission : Permissions.BasePermission, new()
    {
        var permissionStatus = await Permissions.CheckStatusAsync<TPermission>();

        // Asks the user only when the status is not Granted, so a Limited status is requested
        // again.
        if (permissionStatus != PermissionStatus.Granted)
        {
            permissionStatus = await Permissions.RequestAsync<TPermission>();
        }

        return permissionStatus;
    }

    private async void OnSettingsClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new SettingsPage());
    }

    /// <summary>
    /// Posts {"storeNumber": value} as JSON and returns the raw response body on success; a
    /// non-success status or any thrown exception becomes "-1", so the caller checks one value for
    /// every failure.
    /// </summary>
    private static async Task<string> GetStoreInfo(string strStore)
    {
        try
        {
            using var client = new HttpClient();
            var m_Url = Globals.ServiceUrl("https://inspection-api.example/api/inspection/getStoreInfo");
            var jsonObject = new System.Text.Json.Nodes.JsonObject();

            jsonObject.Add("storeNumber", strStore);

            var stringContent = new StringContent(jsonObject.ToString(), Encoding.UTF8, "application/json");

            var response = await client.PostAsync(m_Url, stringContent);

            if (response.IsSuccessStatusCode)
            {
                var responseString = await response.Content.ReadAsStringAsync();

                return responseString;
            }

            return "-1";
        }
        catch (Exception)
        {
            return "-1";
        }

    }

    private async void OnStoreClicked(object sender, EventArgs e)
    {
        if (string.IsNullOrEmpty(store.Text))
        {
            await DisplayAlert("Store", "Please enter a Store Number", "OK");
        }
        else
        {
            string strStore = store.Text.Trim();

            // THIS HIDES THE KEYBOARD
            store.IsEnabled = false;
            store.IsEnabled = true;

            Stores thisStore = new Stores();

            string strStoreInfo = await GetStoreInfo(strStore);



            // An empty body and "-1" both mean the lookup failed; returning here leaves all
            // Globals unchanged.
            if (string.IsNullOrEmpty(strStoreInfo) || "-1".Equals(strStoreInfo))
            {
                await DisplayAlert("Error", $"Error Getting Store Number {strStore} information", "OK");
                return;
            }

            // A missing store comes back as the plain text Not Found, compared exactly before any
            // JSON parsing.
            if ("Not Found" == strStoreInfo)
            {
                await DisplayAlert("Store", $"Store Number {strStore} was not found", "OK");
            }
            else
            {
                thisStore = JsonConvert.DeserializeObject<Stores>(strStoreInfo);

                string strMessage = $"{thisStore.name}\n{thisStore.address} {thisStore.suite}\n{thisStore.city}, {thisStore.province}\nTotal Interceptors at this location : {thisStore.traps} ";

                bool answer = await DisplayAlert("Correct Store ?", strMessage, "Yes", "No");

                if (answer)
                {
                    // Store data reaches Globals only after the user answers Yes, so answering No
                    // keeps the earlier store values.
                    Globals.strStore = strStore;
                    Globals.storeTraps = thisStore.traps;
                    Globals.address1 = thisStore.address + " " + thisStore.suite;
                    Globals.address2 = thisStore.city + " " + thisStore.province;
                    // The store globals are already set here, so stopping for a missing name or
                    // pin still leaves the confirmed store recorded.
                    if (string.IsNullOrEmpty(Globals.username) || string.IsNullOrEmpty(Globals.pin))
                    {
                        await DisplayAlert("Required", "Please set a Username and Pin to continue", "OK");
                        return;
                    }
                    else
                    {
                        // VALIDATE USER
                        var valIdentity = await SettingsPage.ValidateNamePin(Globals.username, Globals.pin);

                        // A result of "0" means the name and pin were rejected; any other value
                        // opens the cleaning page.
                        if (valIdentity == "0")
                        {

                            Dispatcher.Dispatch(async () =>
                            {
                                await DisplayAlert("Not Valid", "Username and Pin are NOT Valid", "OK");

                            });
                        }
                        else
                        {
                            // originalTrap is reset to "0" each time before a new cleaning page is
                            // pushed.
                            Globals.originalTrap = "0";
                            await Navigation.PushAsync(new CleaningPage());
                        }
                    }
                }
            }

        }
    }
}
