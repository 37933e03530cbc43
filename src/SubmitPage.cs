/*
 * Shows one saved inspection record for review and posts it as JSON to a web service. The
 * constructor builds a repository and loads the records for Globals.cleaningID into a static list
 * that every instance shares. OnAppearing copies the first record's fields into labels and writes
 * the device platform into that record, so it must run before submit for the platform to be sent.
 * Submitting serializes that first record, posts it and sets the buttons from the response. The
 * home button then trims the navigation stack back to its root.
 */
using System.Text;
using System.Text.Json;
using WelleMex.DBHelpers;
using WelleMex.Models;
using Microsoft.Maui.Devices;

namespace WelleMex;

public partial class SubmitPage : ContentPage
{
    public static AppRepository AppRepo { get; private set; }

    /// <summary>
    /// Static, so each newly built page replaces the list for all instances; only index 0 is ever
    /// read.
    /// </summary>
    static List<Inspection> toSubmit = new List<Inspection>();

    public SubmitPage()
    {
        InitializeComponent();
        //Set the AppRepository for Interceptor details
        AppRepo = new AppRepository(Globals.dbPathApp);

        NavigationPage.SetHasBackButton(this, false);

        // OnAppearing reads index 0 without checking the count, so an empty result throws there.
        toSubmit = AppRepo.GetCurrentInspection(Globals.cleaningID);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // The progress indicator and home button are hidden each time the page appears, and submit
        // reveals them.
        uploadLabel.IsVisible = false;
        uploadAI.IsVisible = false;
        uploadAI.IsRunning = false;
        homeBtn.IsVisible = false;

        StoreNumber.Text = toSubmit[0].store;
        Interceptor.Text = toSubmit[0].trapNumber;
        Successful.Text = toSubmit[0].cleaned;

        // The image length only sets the Yes/No label; the image itself goes out inside the
        // serialized record.
        if (toSubmit[0].imageData.Length > 0)
        {
            Acquired.Text = "Yes";
        }
        else
        {
            Acquired.Text = "No";
        }

        // Leading zeros and a trailing dot are stripped from non-zero amounts, so "012." shows as
        // "12". A plain "0" is shown as is, because stripping it would leave an empty label.
        if (toSubmit[0].fog.Trim() != "0")
            Grease.Text = toSubmit[0].fog.TrimStart('0').TrimEnd('.');
        else
            Grease.Text = toSubmit[0].fog;

        if (toSubmit[0].water.Trim() != "0")
            Liquids.Text = toSubmit[0].water.TrimStart('0').TrimEnd('.');
        else
            Liquids.Text = toSubmit[0].water;

        if (toSubmit[0].fats.Trim() != "0")
            Solids.Text = toSubmit[0].fats.TrimStart('0').TrimEnd('.');
        else
            Solids.Text = toSubmit[0].fats;

        DataEntered.Text = toSubmit[0].dataEntered;
        NotReason.Text = toSubmit[0].notEnteredReason.Trim();
        Baffle.Text = toSubmit[0].baffle;
        FlowPlate.Text = toSubmit[0].flowPlate;
        Gasket.Text = toSubmit[0].gasket;
        IBody.Text = toSubmit[0].interceptorBody;
        Lid.Text = toSubmit[0].lid;
        LidFastener.Text = toSubmit[0].lidFastener;
        Cap.Text = toSubmit[0].outletCap;
        Drain.Text = toSubmit[0].drainsFlowing;
        Other.Text = toSubmit[0].otherDeficiency;
        Notes.Text = toSubmit[0].notes.Trim();
        Debris.Text = toSubmit[0].debrisCleaned;
        PestsBefore.Text = toSubmit[0].pestsBefore;
        PestsAfter.Text = toSubmit[0].pestsAfter;
        LidDown.Text = toSubmit[0].trapLid;
        Alarmed.Text = toSubmit[0].alarmDoor;
        // This is written into the record rather than a label, so the submitted JSON carries the
        // platform name.
        toSubmit[0].platform = DeviceInfo.Current.Platform.ToString().Trim();
    }

    async void OnsubmitClicked(object sender, EventArgs e)
    {
        // Nothing happens when no record was loaded.
        if (toSubmit.Count > 0)
        {
            uploadLabel.IsVisible = true;
            uploadAI.IsVisible = true;
            uploadAI.IsRunning = true;

            string jsonString = JsonSerializer.Serialize(toSubmit[0]);

            using HttpResponseMessage saveCode = await SubmitInspection(jsonString);

            uploadLabel.IsVisible = false;
            uploadAI.IsVisible = false;
            uploadAI.IsRunning = false;

            // HttpResponseMessage.ToString includes the reason phrase, so a response whose reason
            // is "OK" matches, while the 500 built by SubmitInspection does not.
            if (saveCode.ToString().Contains("OK"))
            {
                homeBtn.IsVisible = true;
                // Hiding submit after success stops the same record from being posted again from
                // this page.
                submitBtn.IsVisible = false;

                await DisplayAlert("Update", "Update Successful", "OK");
            }
            else
            {
                await DisplayAlert("Update", "Update Failed", "OK");

                // On failure submit stays visible for a retry, and home gives a way out.
                homeBtn.IsVisible = true;
            }
        }
    }

    /// <summary>
    /// Returns the integer parsed from the response body on success, 0 on a non-success status, and
    /// -1 on any exception, including a body that is not an integer.
    /// </summary>
    static async Task<int> SubmitImageData(string cleaningID, string imageData)
    {
        try
        {
            //Send the inspection data
            using HttpClient client = new HttpClient();

            string url = Globals.ServiceUrl("https://giapi.inspections.example/api/inspection/imageupload");
            var inspectionUpload = new System.Text.Json.Nodes.JsonObject();
            inspectionUpload.Add("cleaningID", cleaningID);
            inspectionUpload.Add("imageData", imageData);

            var content =
                new StringContent(inspectionUpload.ToString(),
                Encoding.UTF8, "application/json");

            //POST
            HttpResponseMessage saveCode = await client.PostAsync(url, content);

            if (saveCode.IsSuccessStatusCode)
            {
                return int.Parse(await saveCode.Content.ReadAsStringAsync());
            }

            return 0;
        }
        catch (Exception ex)
        {
            return -1;
        }
    }

    static async Task<HttpResponseMessage> SubmitInspection(string json)
    {
        // Starts as null so that an exception during the post is turned into a 500 response, and
        // the caller always gets a response.
        HttpResponseMessage response = null;
        try
        {
            //Send the inspection data
            using HttpClient client = new HttpClient();

            string url = Globals.ServiceUrl("https://giapiV3.inspections.example/api/inspection/dataupload");

            var content =
                new StringContent(json,
                Encoding.UTF8, "application/json");

            //POST
            response = await client.PostAsync(url, content);            

        }
        catch (Exception ex)
        {
            if (response == null)
            {
                response = new HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError);
            }
        }

        return response;
    }

    async void OnhomeClicked(object sender, EventArgs e)
    {
        // Removes the page at index 1 until only the root and this page remain, then PopAsync
        // returns to the root. For example, a stack of 5 takes three removals and one pop.
        while (Navigation.NavigationStack.Count > 2)
        {
            this.Navigation.RemovePage(this.Navigation.NavigationStack[1]);
        };

        await this.Navigation.PopAsync();
    }
}
