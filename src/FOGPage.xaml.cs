/*
 * Lets the user enter three percentage readings and a yes/no "data entered" choice with a reason
 * for the current cleaning record. On appearing, the page loads the record for Globals.cleaningID
 * from the app repository into a static list and fills the fields, showing the reason controls
 * only when data was not entered. The radio handler toggles those controls, and the keyboard
 * helpers hide the keyboard and shift the layout on iOS. On continue, the readings are summed, and
 * only a total of exactly 100 is saved through UpdateFOG before DeficienciesPage is pushed.
 */
namespace WelleMex;

using WelleMex.DBHelpers;
using WelleMex.Models;
using System;
using System.Collections.Generic;

using CommunityToolkit.Maui.Behaviors;



public partial class FOGPage : ContentPage
{
    /// <summary>
    /// Holds the records returned for the current cleaning ID; only the first element is read, and
    /// DEChanged relies on OnAppearing having filled it.
    /// </summary>
    static List<Inspection> toSubmit = new List<Inspection>();

    public static DBHelpers.AppRepository AppRepo { get; private set; }

    public FOGPage()
	{
		InitializeComponent();

        // A new repository is created for each page instance and stored in a static property, so
        // the most recently constructed page's repository is the one shared.
        AppRepo = new DBHelpers.AppRepository(Globals.dbPathApp);

        // Disable the back button
        NavigationPage.SetHasBackButton(this, false);

    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        hideKeyboardBtn.IsVisible = false;
        NotEnteredReason.IsVisible = false;

        toSubmit = AppRepo.GetCurrentInspection(Globals.cleaningID);

        // An empty dataEntered counts as "Yes", so a record with no stored choice opens with the
        // reason controls hidden.
        if (toSubmit[0].dataEntered.Equals("Yes") || toSubmit[0].dataEntered.Equals("") )
        {
            DEY.IsChecked = true;
            NEF.IsVisible = false;
            NEL.IsVisible = false;
        }
        else
        {
            DEN.IsChecked = true;
            NotEnteredReason.Text = toSubmit[0].notEnteredReason.Trim();
            NEF.IsVisible = true;
            NEL.IsVisible = true;
            NotEnteredReason.IsVisible = true;
        }
        

        // Empty readings show as "0", and ClearLeadingZero clears that placeholder when the entry
        // is tapped.
        fog.Text = toSubmit[0].fog == "" ? "0" : toSubmit[0].fog;
        water.Text = toSubmit[0].water == "" ? "0" : toSubmit[0].water;
        fats.Text = toSubmit[0].fats == "" ? "0" : toSubmit[0].fats;

    }

    private void DEChanged(object sender, CheckedChangedEventArgs e)
    {
        if (DEY.IsChecked == true)
        {
            NotEnteredReason.IsVisible = false;
            NEF.IsVisible = false;
            NEL.IsVisible = false;
            NotEnteredReason.Text = "";
        }
        if (DEN.IsChecked == true)
        {
            NotEnteredReason.IsVisible = true;
            NEF.IsVisible = true;
            NEL.IsVisible = true;
            // The Yes branch clears the reason text, so switching back to No reloads the stored
            // reason rather than what was typed before.
            NotEnteredReason.Text = toSubmit[0].notEnteredReason.Trim();
        }



    }

    private void Entry_Focused(object sender, FocusEventArgs e)
    {
        ShowKeyboardButton(sender, e);
        if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
        {
            // On iOS the layout slides up 250 units over 50 ms so the keyboard does not cover the
            // entry, and Entry_Unfocused moves it back.
            layout.TranslateTo(0, -250, 50);
        }
    }

    private void Entry_Unfocused(object sender, FocusEventArgs e)
    {
        if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
        {
            layout.TranslateTo(0, 0, 50);
        }
    }

    private void ClearLeadingZero(object sender, System.EventArgs e)
    {
        var entry = (Entry)sender;
        if (entry.Text == "0")
        {
            entry.Text = "";
        }
        entry.Focus();

    }

    private void SetAtRight(object sender, System.EventArgs e)
    {
        var entry = (Entry)sender;
        // Puts the cursor after the last character of the entry's text.
        entry.CursorPosition = entry.Text.Length;
    }

    private void DismissKeyboard(object sender, System.EventArgs e)
    {
        // Turning each entry off and on drops its focus, which closes the keyboard.
        fog.IsEnabled = false;
        fog.IsEnabled = true;
        water.IsEnabled = false;
        water.IsEnabled = true;
        fats.IsEnabled = false;
        fats.IsEnabled = true;
    }


    private void ShowKeyboardButton(object sender, System.EventArgs eventArgs)
    {
        hideKeyboardBtn.IsVisible = true;
    }

    private void HideKeyboardClicked(object sender, System.EventArgs e)
    {
        NotEnteredReason.IsEnabled = false;
        NotEnteredReason.IsEnabled = true;
        hideKeyboardBtn.IsVisible = false;
    }

    async void OnRepairsClicked(object sender, EventArgs e)
    {
        DismissKeyboard(null, null);

        decimal totalReadings = 0.0m;

        try
        {
            // A blank field counts as 0. If any field fails to parse, the exception is swallowed
            // and totalReadings stays 0, because the sum is assigned only after all three parse,
            // so the alert is shown.
            decimal fogR = string.IsNullOrEmpty(fog.Text) ? 0.0m : Convert.ToDecimal(fog.Text.Trim());
            decimal water_r = string.IsNullOrEmpty(water.Text) ? 0.0m : Convert.ToDecimal(water.Text.Trim());
            decimal fats_r = string.IsNullOrEmpty(fats.Text) ? 0.0m : Convert.ToDecimal(fats.Text.Trim());

            totalReadings = fogR + water_r + fats_r;
        } 
        catch (Exception error)
        {
            error.ToString();
        }

        // The check is an exact decimal comparison: 60 + 30 + 10 = 100 is saved, while 60 + 30 +
        // 9.5 = 99.5 shows the alert and nothing is saved.
        if (totalReadings != 100)
        {
            await DisplayAlert($"Readings Total =  {totalReadings} %", "Total MUST equal 100%", "OK");
        }
        else
        {
            string dataEntered = DEY.IsChecked == true ? "Yes" : "No";
            string notEnteredRead = NotEnteredReason.Text.Trim();
            // The trimmed text is stored rather than the parsed decimals, with blanks saved as
            // "0".
            string gFOG = string.IsNullOrEmpty(fog.Text.Trim()) ? "0" : fog.Text.Trim();
            string Liq = string.IsNullOrEmpty(water.Text.Trim()) ? "0" : water.Text.Trim();
            string sFats = string.IsNullOrEmpty(fats.Text.Trim()) ? "0" : fats.Text.Trim();

            AppRepo.UpdateFOG(Globals.cleaningID, gFOG, Liq, sFats, dataEntered, notEnteredRead);


            await Navigation.PushAsync(new DeficienciesPage());
        }

    }
}
