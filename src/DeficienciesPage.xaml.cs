/*
 * Shows and records the deficiency checks for the inspection identified by Globals.cleaningID,
 * with one radio-button group per item and a free-text notes entry. On appearing, it loads that
 * inspection through the shared AppRepo and checks the button matching each stored string, or a
 * default set when nothing is stored yet. Each group's CheckedChanged handler copies the checked
 * button's Value into a string field, and those fields are what OnSubmitClicked reads. Submitting
 * requires every field to be non-empty, then writes them with the trimmed notes through
 * UpdateDeficiencies and pushes RepairsPage.
 */
using WelleMex.DBHelpers;
using WelleMex.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using WelleMex;
using Microsoft.Maui.Controls;

namespace WelleMex;

public partial class DeficienciesPage : ContentPage
{
	/// <summary>
	/// Static and replaced by each new page instance, so every DeficienciesPage shares the
	/// repository created by the most recent constructor.
	/// </summary>
	public static AppRepository AppRepo { get; private set; }

	/// <summary>
	/// Static and reloaded on every OnAppearing; only element 0 is read, as the current inspection
	/// row.
	/// </summary>
	private static List<Inspection> toSubmit = new List<Inspection>();
	
	/// <summary>
	/// These nine fields each hold the Value text of the checked button in one group. They start
	/// empty, change only in that group's CheckedChanged handler, and OnSubmitClicked refuses to
	/// save while any of them is still empty.
	/// </summary>
	string baffle = string.Empty;
	string flowPlate = string.Empty;
	string gasket = string.Empty;
	string interceptorBody = string.Empty;
	string lid = string.Empty;
	string lidFastener = string.Empty;
	string outletCap = string.Empty;
    string drainsFlowing = string.Empty;
    string otherDeficiency = string.Empty;

    public DeficienciesPage()
	{
		InitializeComponent();
        // The repository opens the database at Globals.dbPathApp; OnAppearing and OnSubmitClicked
        // both go through it.
        AppRepo = new AppRepository(Globals.dbPathApp);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Expects at least one row for the current cleaning ID, since every branch below reads
        // toSubmit[0].
        toSubmit = AppRepo.GetCurrentInspection(Globals.cleaningID);

        // Set the default to good if there is no data
        if (toSubmit[0].baffle == string.Empty)
        {
            // An empty baffle alone is taken to mean no deficiencies were saved yet. The first
            // button of each group is checked, except for other deficiency, where OD2 is the
            // button that also stands for any stored value other than "Yes".
            BD1.IsChecked = true;
            FPD1.IsChecked = true;
			GD1.IsChecked = true;
			IBD1.IsChecked = true;
			LD1.IsChecked = true;
			LFD1.IsChecked = true;
			OCD1.IsChecked = true;           
            DFD1.IsChecked = true;
            OD2.IsChecked = true;
        }
        else {
			// The seven component groups share one mapping: "Broken", "Seized", "Missing" and
			// "N/A" check buttons 2 to 5, and any other string checks button 1. For example, a
			// stored lid of "Missing" checks LD4.
			switch(toSubmit[0].baffle)
			{
				case "Broken":
                    BD2.IsChecked = true;
                    break;
                case "Seized":
                    BD3.IsChecked = true;
                    break;
                case "Missing":
                    BD4.IsChecked = true;
                    break;
                case "N/A":
                    BD5.IsChecked = true;
                    break;
				default:
                    BD1.IsChecked = true;
                    break;
            }

			switch (toSubmit[0].flowPlate)
			{
				case "Broken":
                    FPD2.IsChecked = true;
                    break;
                case "Seized":
                    FPD3.IsChecked = true;
                    break;
                case "Missing":
                    FPD4.IsChecked = true;
                    break;
                case "N/A":
                    FPD5.IsChecked = true;
                    break;
                default:
                    FPD1.IsChecked = true;
                    break;
            }

			switch (toSubmit[0].gasket)
			{
				case "Broken":
                    GD2.IsChecked = true;
                    break;
				case "Seized":
					GD3.IsChecked = true;
					break;
				case "Missing":
					GD4.IsChecked = true;
					break;
				case "N/A":
					GD5.IsChecked = true;
					break;
				default:
					GD1.IsChecked = true;
					break;
			}

			switch (toSubmit[0].interceptorBody)
			{
				case "Broken":
					IBD2.IsChecked = true;
					break;
				case "Seized":
                    IBD3.IsChecked = true;
                    break;
                case "Missing":
                    IBD4.IsChecked = true;
                    break;
                case "N/A":
                    IBD5.IsChecked = true;
                    break;
                default:
                    IBD1.IsChecked = true;
                    break;
            }

			switch (toSubmit[0].lid)
			{
				case "Broken":
					LD2.IsChecked = true;
					break;
				case "Seized":
					LD3.IsChecked = true;
					break;
				case "Missing":
					LD4.IsChecked = true;
					break;
				case "N/A":
					LD5.IsChecked = true;
					break;
				default:
                    LD1.IsChecked = true;
                    break;
            }

            switch (toSubmit[0].lidFastener)
            {
                case "Broken":
                    LFD2.IsChecked = true;
                    break;
                case "Seized":
                    LFD3.IsChecked = true;
                    break;
                case "Missing":
                    LFD4.IsChecked = true;
                    break;
                case "N/A":
                    LFD5.IsChecked = true;
                    break;
                default:
                    LFD1.IsChecked = true;
                    break;
            }

            switch (toSubmit[0].outletCap)
            {
                case "Broken":
                    OCD2.IsChecked = true;
                    break;
                case "Seized":
                    OCD3.IsChecked = true;
                    break;
                case "Missing":
                    OCD4.IsChecked = true;
                    break;
                case "N/A":
                    OCD5.IsChecked = true;
                    break;
                default:
                    OCD1.IsChecked = true;
                    break;
            }

			// Drains flowing has two choices: only the exact string "Flush" checks DFD2, and
			// anything else falls back to DFD1.
			if (toSubmit[0].drainsFlowing == "Flush")
			{
				DFD2.IsChecked = true;	
			}
			else
			{ 
                DFD1.IsChecked = true;
            }

            // Only the exact string "Yes" checks OD1; any other stored value, including an empty
            // one, checks OD2.
            if (toSubmit[0].otherDeficiency == "Yes")
            {
                OD1.IsChecked = true;
            }
            else
            {
                OD2.IsChecked = true;
            }

			// Notes are shown trimmed and are only loaded when saved deficiency data exists; in
			// the default branch the entry keeps whatever text it already had.
			OE.Text = toSubmit[0].notes.Trim();
        }
    }

	/// <summary>
	/// CheckedChanged fires both for the button being cleared and the one being set, in either
	/// order. Only the event of the button being set changes the field, so the field keeps the
	/// chosen value. The other group handlers below follow the same pattern.
	/// </summary>
	private void BDChanged(object sender, CheckedChangedEventArgs e)
	{
		// The five checks below all assign the same value, so together they mean "if any button in
		// the group is checked". Moving from BD1 to BD2 gives two events: BD2 set (e.Value true)
		// stores BD2's Value, while BD1 cleared (e.Value false) assigns baffle to itself.
		// Whichever order they arrive in, baffle ends as BD2's Value.
		var boundRadioBtnValue = e.Value ? ((RadioButton)sender).Value.ToString() : baffle;

		if (BD1.IsChecked)
		{
			baffle = boundRadioBtnValue;
		}
		if (BD2.IsChecked)
		{
			baffle = boundRadioBtnValue;
		}
        if (BD3.IsChecked)
        {
            baffle = boundRadioBtnValue;
        }
        if (BD4.IsChecked)
        {
            baffle = boundRadioBtnValue;
        }
        if (BD5.IsChecked)
        {
            baffle = boundRadioBtnValue;
        }
    }

	/// <summary>
	/// Same pattern for the flow plate group, FPD1 to FPD5.
	/// </summary>
	private void FPDChanged(object sender, CheckedChangedEventArgs e)
    {
        var boundRadioBtnValue = e.Value ? ((RadioButton)sender).Value.ToString() : flowPlate;
        if (FPD1.IsChecked)
		{
            flowPlate = boundRadioBtnValue;
		}
		if (FPD2.IsChecked)
		{
            flowPlate = boundRadioBtnValue;
        }
        if (FPD3.IsChecked)
        {
            flowPlate = boundRadioBtnValue;
        }
        if (FPD4.IsChecked)
        {
            flowPlate = boundRadioBtnValue;
        }
        if (FPD5.IsChecked)
        {
            flowPlate = boundRadioBtnValue;
        }
    }

	/// <summary>
	/// Same pattern for the gasket group, GD1 to GD5.
	/// </summary>
	private void GDChanged(object sender, CheckedChangedEventArgs e)
    {
        var boundRadioBtnValue = e.Value ? ((RadioButton)sender).Value.ToString() : gasket;
        if (GD1.IsChecked)
		{
            gasket = boundRadioBtnValue;
        }
		if (GD2.IsChecked)
		{
            gasket = boundRadioBtnValue;
        }
        if (GD3.IsChecked)
        {
            gasket = boundRadioBtnValue;
        }
        if (GD4.IsChecked)
        {
            gasket = boundRadioBtnValue;
        }
        if (GD5.IsChecked)
        {
            gasket = boundRadioBtnValue;
        }
    }

	/// <summary>
	/// Same pattern for the interceptor body group, IBD1 to IBD5.
	/// </summary>
	private void IBDChanged(object sender, CheckedChangedEventArgs e)
    {
        var boundRadioBtnValue = e.Value ? ((RadioButton)sender).Value.ToString() : interceptorBody;
        if (IBD1.IsChecked)
		{
			interceptorBody = boundRadioBtnValue;
        }
		if (IBD2.IsChecked)
		{
            interceptorBody = boundRadioBtnValue;
        }
        if (IBD3.IsChecked)
        {
            interceptorBody = boundRadioBtnValue;
        }
        if (IBD4.IsChecked)
        {
            interceptorBody = boundRadioBtnValue;
        }
        if (IBD5.IsChecked)
        {
            interceptorBody = boundRadioBtnValue;
        }
    }

	/// <summary>
	/// Same pattern for the lid group, LD1 to LD5.
	/// </summary>
	private void LDChanged(object sender, CheckedChangedEventArgs e)
    {
        var boundRadioBtnValue = e.Value ? ((RadioButton)sender).Value.ToString() : lid;
        if (LD1.IsChecked)
		{
            lid = boundRadioBtnValue;
        }
		if (LD2.IsChecked)
		{
            lid = boundRadioBtnValue;
        }
        if (LD3.IsChecked)
        {
            lid = boundRadioBtnValue;
        }
        if (LD4.IsChecked)
        {
            lid = boundRadioBtnValue;
        }
        if (LD5.IsChecked)
        {
            lid = boundRadioBtnValue;
        }
    }

	/// <summary>
	/// Same pattern for the lid fastener group, LFD1 to LFD5.
	/// </summary>
	private void LFDChanged(object sender, CheckedChangedEventArgs e)
    {
        var boundRadioBtnValue = e.Value ? ((RadioButton)sender).Value.ToString() : lidFastener;
        if (LFD1.IsChecked)
		{
            lidFastener = boundRadioBtnValue;
        }
		if (LFD2.IsChecked)
		{
            lidFastener = boundRadioBtnValue;
        }
        if (LFD3.IsChecked)
        {
            lidFastener = boundRadioBtnValue;
        }
        if (LFD4.IsChecked)
        {
            lidFastener = boundRadioBtnValue;
        }
        if (LFD5.IsChecked)
        {
            lidFastener = boundRadioBtnValue;
        }
    }

	/// <summary>
	/// Same pattern for the outlet cap group, OCD1 to OCD5.
	/// </summary>
	private void OCDChanged(object sender, CheckedChangedEventArgs e)
    {
        var boundRadioBtnValue = e.Value ? ((RadioButton)sender).Value.ToString() : outletCap;
        if (OCD1.IsChecked)
		{
            outletCap = boundRadioBtnValue;
        }
		if (OCD2.IsChecked)
		{
            outletCap = boundRadioBtnValue;
        }
        if (OCD3.IsChecked)
        {
            outletCap = boundRadioBtnValue;
        }
        if (OCD4.IsChecked)
        {
            outletCap = boundRadioBtnValue;
        }
        if (OCD5.IsChecked)
        {
            outletCap = boundRadioBtnValue;
        }
    }

	/// <summary>
	/// Two-button group; a clear event leaves drainsFlowing as it was, as in the five-button
	/// handlers.
	/// </summary>
	private void DFDChanged(object sender, CheckedChangedEventArgs e)
    {
        var boundRadioBtnValue = e.Value ? ((RadioButton)sender).Value.ToString() : drainsFlowing;
        if (DFD1.IsChecked)
		{
            drainsFlowing = boundRadioBtnValue;
        }
		if (DFD2.IsChecked)
		{
            drainsFlowing = boundRadioBtnValue;
        }
    }

	/// <summary>
	/// Two-button group; OD1 and OD2 feed otherDeficiency the same way.
	/// </summary>
	private void ODChanged(object sender, CheckedChangedEventArgs e)
    {
        var boundRadioBtnValue = e.Value ? ((RadioButton)sender).Value.ToString() : otherDeficiency;
        if (OD1.IsChecked)
		{
            otherDeficiency = boundRadioBtnValue;
        }
		if (OD2.IsChecked)
		{
            otherDeficiency = boundRadioBtnValue;
        }
    }

    private void Entry_Focused(object sender, FocusEventArgs e)
    {
        // Only on iOS, the layout slides 250 units up over 50 ms while the entry has focus. The
        // animation is not awaited, so the handler returns at once.
        if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
        {
            layout.TranslateTo(0, -250, 50);
        }
    }

    private void Entry_Unfocused(object sender, FocusEventArgs e)
    {
        if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
        {
            // Restores the offset set in Entry_Focused by moving the layout back to y = 0; other
            // platforms were never moved.
            layout.TranslateTo(0, 0, 50);
        }
    }

    // Proceed to repairs
    private async void OnSubmitClicked(object sender, EventArgs e)
    {

		// Any empty field blocks the save and navigation; the user stays on the page after the
		// alert.
		if (baffle.Equals(string.Empty) || flowPlate.Equals(string.Empty) || gasket.Equals(string.Empty) ||
			interceptorBody.Equals(string.Empty) || lid.Equals(string.Empty) || lidFastener.Equals(string.Empty) ||
			outletCap.Equals(string.Empty) || drainsFlowing.Equals(string.Empty) ||
			otherDeficiency.Equals(string.Empty))
		{
			await DisplayAlert("Deficiencies", "Select One from Each Item", "OK");
		}
        else
        {
            // A null or empty entry becomes an empty string, so UpdateDeficiencies always receives
            // a non-null notes value.
            string notes = string.IsNullOrEmpty(OE.Text) ? string.Empty : OE.Text.Trim();

            // Update changes to the inspection table
            AppRepo.UpdateDeficiencies(Globals.cleaningID, baffle, flowPlate, gasket, interceptorBody, lid, lidFastener,
                outletCap, drainsFlowing, otherDeficiency, notes);
        
            // The update is made before RepairsPage is pushed, so the stored record already holds
            // these choices when the next page is created.
            await Navigation.PushAsync(new RepairsPage());
        }
    }
}
