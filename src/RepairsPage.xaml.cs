/*
 * Shows five yes/no radio-button pairs for one inspection record and saves the answers. The
 * constructor and every OnAppearing reload the record for Globals.cleaningID from the app database
 * and check one button in each pair. Pressing the button writes the five answers back and then
 * opens SubmitPage.
 */
using System.Collections.Generic;
using WelleMex.DBHelpers;
using WelleMex.Models;

namespace WelleMex;

public partial class RepairsPage : ContentPage
{
	/// <summary>
	/// Static and replaced by each new page, so every instance uses the repository the latest
	/// constructor created.
	/// </summary>
	public static AppRepository AppRepo {get; private set; }
	static List<Inspection> toSubmit = new List<Inspection>();
	public RepairsPage()
	{
		InitializeComponent();
		AppRepo = new AppRepository(Globals.dbPathApp);
		NavigationPage.SetHasBackButton(this, false);

		toSubmit = AppRepo.GetCurrentInspection(Globals.cleaningID);
		// Only the first returned inspection is read, and an empty result makes this index throw.
		// An empty debrisCleaned marks an unfilled record, which gets the defaults No, No, Yes,
		// Yes, Yes.
		if(toSubmit[0].debrisCleaned == string.Empty)
		{
			DPBN.IsChecked = true;
			DPAN.IsChecked = true;
			DCY.IsChecked = true;
			TLY.IsChecked = true;
			ADY.IsChecked = true;
		}
		else
		{
			// Any stored value other than exactly "Yes", including a different case, selects the
			// No button.
			if(toSubmit[0].pestsBefore.Equals("Yes"))
			{
				DPBY.IsChecked = true;
			}
			else
			{
				DPBN.IsChecked = true;
			}

			if(toSubmit[0].pestsAfter.Equals("Yes"))
			{
				DPAY.IsChecked = true;
			}
			else
			{
				DPAN.IsChecked = true;
			}

			if(toSubmit[0].debrisCleaned.Equals("Yes"))
			{
				DCY.IsChecked = true;
			}
			else
			{
				DCN.IsChecked = true;
			}

			if(toSubmit[0].trapLid.Equals("Yes"))
			{
				TLY.IsChecked = true;
			}
			else
			{
				TLN.IsChecked = true;
			}

			if(toSubmit[0].alarmDoor.Equals("Yes"))
			{
				ADY.IsChecked = true;
			}
			else
			{
				ADN.IsChecked = true;
			}
		}
	}
	protected override void OnAppearing()
	{
		base.OnAppearing();
		// Repeats the constructor's load so the buttons match the stored record each time the page
		// is shown again.
		toSubmit = AppRepo.GetCurrentInspection(Globals.cleaningID);
		if(toSubmit[0].debrisCleaned == string.Empty)
		{
			DPBN.IsChecked = true;
			DPAN.IsChecked = true;
			DCY.IsChecked = true;
			TLY.IsChecked = true;
			ADY.IsChecked = true;
		}
		else
		{
			if(toSubmit[0].pestsBefore.Equals("Yes"))
			{
				DPBY.IsChecked = true;
			}
			else
			{
				DPBN.IsChecked = true;
			}

			if(toSubmit[0].pestsAfter.Equals("Yes"))
			{
				DPAY.IsChecked = true;
			}
			else
			{
				DPAN.IsChecked = true;
			}

			if(toSubmit[0].debrisCleaned.Equals("Yes"))
			{
				DCY.IsChecked = true;
			}
			else
			{
				DCN.IsChecked = true;
			}

			if(toSubmit[0].trapLid.Equals("Yes"))
			{
				TLY.IsChecked = true;
			}
			else
			{
				TLN.IsChecked = true;
			}

			if(toSubmit[0].alarmDoor.Equals("Yes"))
			{
				ADY.IsChecked = true;
			}
			else
			{
				ADN.IsChecked = true;
			}
		}
	}
	private async void OnDeficienciesClicked(object sender, EventArgs e)
	{
		// Only the Yes button of each pair is read, so an unchecked Yes is saved as "No".
		string pB = DPBY.IsChecked ? "Yes" : "No";
		string pA = DPAY.IsChecked ? "Yes" : "No";
		string dC = DCY.IsChecked ? "Yes" : "No";
		string tL = TLY.IsChecked ? "Yes" : "No";
		string aD = ADY.IsChecked ? "Yes" : "No";

		AppRepo.UpdateRepairs(Globals.cleaningID, pB, pA, dC, tL, aD);
		await Navigation.PushAsync(new SubmitPage());
	}
}
