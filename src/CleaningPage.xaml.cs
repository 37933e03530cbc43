/*
 * Records the first step of an interceptor cleaning: the user picks one of up to four traps, says
 * whether the cleaning succeeded, takes a photo and, on a failure, types a reason. Each record is
 * keyed by a cleaning ID made of the zero-padded store number, the page's creation date and the
 * trap number. A remote check rejects traps already submitted under their ID. OnFOGClicked writes
 * the record to the local repository, inserting on the first pass and updating when
 * Globals.originalTrap shows one exists, then opens FOGPage for Yes or NotCleanedSubmit for No.
 * State reaches later pages through Globals and static fields, and Quit resets it.
 */
using System.Text.Json.Nodes;
using Microsoft.Maui.Storage;
using WelleMex.DBHelpers;
using WelleMex.Models;

namespace WelleMex
{
  public partial class CleaningPage : ContentPage
  {
    Location? _location;
    /// <summary>
    /// Static, so each new page replaces it and every instance shares the same repository.
    /// </summary>
    public static AppRepository AppRepo { get; private set; }
    /// <summary>
    /// Base64 of the downsized photo; it stays empty until a capture succeeds, which keeps Continue
    /// disabled on the Yes path.
    /// </summary>
    private string imageData = string.Empty;
    /// <summary>
    /// 0 means no trap is chosen, and OnFOGClicked refuses to save while it is 0.
    /// </summary>
    private int trapNumber;
    private string strStore = string.Empty;
    /// <summary>
    /// Static, so the record loaded in OnAppearing and its ID in oldID outlive this page instance.
    /// </summary>
    static List<Inspection> toSubmit = new();
    static string oldID = string.Empty;
    /// <summary>
    /// Fixed when the page is built, so every cleaning ID this page makes uses that day even if the
    /// page stays open past midnight.
    /// </summary>
    string cleanDate = DateTime.Now.ToString("MMddyyyy");
    readonly string today = DateTime.Now.ToString("d");

    public CleaningPage()
    {
      InitializeComponent();
      AppRepo = new(Globals.dbPathApp!);
      // Clears all local inspection records each time a new page is built, so nothing from an
      // earlier visit remains in the table.
      AppRepo.RemoveAllInspectionRecords();

      // The location lookup runs after the constructor returns. Globals.currentLocation takes this
      // visit's result, so a failed lookup leaves no location rather than an earlier one.
      Dispatcher.Dispatch( async () =>
      {
        _location = await Utils.GPS.GetCurrentLocation();
        if (null == _location)
        {
          Globals.currentLocation = null;
          await DisplayAlert("GPS", "Unable to get current location\nGPS Location is required to submit data.", "OK");
        }
        else
        {
          Globals.currentLocation = _location;
        }
      });
      storeNumber.Text = $"Store : {Globals.strStore}";
      // Globals.strStore must parse as an integer or the constructor throws; "42" becomes "00042",
      // so trap 3 gets "00042", then the eight date digits, then "3".
      strStore = int.Parse(Globals.strStore!).ToString("D5");
      CY.IsChecked = true;
      CN.IsChecked = false;
      Reason.IsVisible = false;
      ReasonFrame.IsVisible = false;
      ReasonLabel.IsVisible = false;
      cleanImage.IsVisible = false;
      fogBtn.IsEnabled = false;
      fogBtn.TextColor = Colors.Red;
      NavigationPage.SetHasBackButton(this, false);
    }
    /// <summary>
    /// Returning true swallows the hardware back button; together with the hidden navigation back
    /// button, Quit is the way off this page.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
      return true;
    }
    protected override async void OnAppearing()
    {
      base.OnAppearing();
      hideKeyboardBtn.IsVisible = false;

      // Hides the trap buttons beyond the store's count, and with a single trap T1 is checked up
      // front. A count of 0 or 4 and above hides nothing.
      switch (Globals.storeTraps)
      {
        case 1:
          T2.IsVisible = false;
          T3.IsVisible = false;
          T4.IsVisible = false;
          T1.IsChecked = true;
          break;
        case 2:
          T3.IsVisible = false;
          T4.IsVisible = false;
          break;
        case 3:
          T4.IsVisible = false;

          break;
        default:
          break;
      }


      // Asks the server about each trap in turn, awaiting each reply, and disables only those that
      // answer 1. A -1 from a failed call leaves the trap selectable. This runs on every
      // appearance, including a return from a later page.
      for (int i = 1; i <= Globals.storeTraps; i++)
      {
        string checkID = $"{strStore}{cleanDate}{i}";
        int submitted = await CheckForInspection(checkID);
        //-1 not applicable probably bad network
        if (submitted == 1)
        {
          switch (i)
          {
            case 1:
              T1.IsEnabled = false;
              break;
            case 2:
              T2.IsEnabled = false;
              break;
            case 3:
              T3.IsEnabled = false;
              break;
            case 4:
              T4.IsEnabled = false;
              break;
              default:
              break;
          }
        }
      }

      // On a return from a later page, reloads the local record for the current cleaning ID. oldID
      // then lets OnFOGClicked notice that the user switched to another trap.
      if(Globals.cleaningID != null)
      {     
         toSubmit = AppRepo.GetCurrentInspection(Globals.cleaningID);
        if (toSubmit.Count > 0)
        {
          oldID = toSubmit[0].cleaningID!;
        }
      }
    }

    /// <summary>
    /// Acts only when T1 becomes checked. It claims trap 1 and writes its cleaning ID before the
    /// server reply arrives, so Globals.cleaningID keeps that ID even when the reply rejects the
    /// trap.
    /// </summary>
    private async void SetTrapNumber1(object sender, CheckedChangedEventArgs e)
    {
      if (T1.IsChecked)
      {
        trapNumber = 1;
        Globals.cleaningID = $"{strStore}{cleanDate}{trapNumber}";
        int exists = await CheckForInspection(Globals.cleaningID);
        if (exists == 1)
        {
          T1.IsChecked = false;
          Dispatcher.Dispatch(() =>
          {
            DisplayAlert("Interceptor 1", "Data has already been sumitted for this Interceptor for " + today, "OK");
          });
          // A trapNumber of 0 blocks OnFOGClicked and keeps Continue disabled on the Yes path. A
          // late reply leaves a trap chosen since then in place.
          trapNumber = trapNumber == 1 ? 0 : trapNumber;
        }
        if (exists == -1)
        {
          Dispatcher.Dispatch(() =>
          {
            DisplayAlert("Interceptor 1", "An Error occured checking for exising trap data", "OK");
          });
          trapNumber = trapNumber == 1 ? 0 : trapNumber;
        }
      }
    }

    /// <summary>
    /// Same steps as SetTrapNumber1, for trap 2.
    /// </summary>
    private async void SetTrapNumber2(object sender, CheckedChangedEventArgs e)
    {
      if (T2.IsChecked)
      {
        trapNumber = 2;
        Globals.cleaningID = $"{strStore}{cleanDate}{trapNumber}";
        int exists = await CheckForInspection(Globals.cleaningID);
        if (exists == 1)
        {
          T2.IsChecked = false;
          Dispatcher.Dispatch(() =>
          {
            DisplayAlert("Interceptor 2", "Data has already been sumitted for this Interceptor for " + today, "OK");
          });
          trapNumber = trapNumber == 2 ? 0 : trapNumber;
        }
        if (exists == -1)
        {
          Dispatcher.Dispatch(() =>
          {
            DisplayAlert("Interceptor 2", "An Error occured checking for exising Interceptor data", "OK");
          });
          trapNumber = trapNumber == 2 ? 0 : trapNumber;
        }
      }
    }

    /// <summary>
    /// Same steps as SetTrapNumber1, for trap 3.
    /// </summary>
    private async void SetTrapNumber3(object sender, CheckedChangedEventArgs e)
    {
      if (T3.IsChecked)
      {
        trapNumber = 3;
        Globals.cleaningID = $"{strStore}{cleanDate}{trapNumber}";
        int exists = await CheckForInspection(Globals.cleaningID);
        if (exists == 1)
        {
          T3.IsChecked = false;
          Dispatcher.Dispatch(() =>
          {
            DisplayAlert("Interceptor 3", "Data has already been sumitted for this Interceptor for " + today, "OK");
          });
          trapNumber = trapNumber == 3 ? 0 : trapNumber;
        }
        if (exists == -1)
        {
          Dispatcher.Dispatch(() =>
          {
            DisplayAlert("Interceptor 3", "An Error occured checking for exising Interceptor data", "OK");
          });
          trapNumber = trapNumber == 3 ? 0 : trapNumber;
        }
      }
    }

    /// <summary>
    /// Same steps as SetTrapNumber1, for trap 4.
    /// </summary>
    private async void SetTrapNumber4(object sender, CheckedChangedEventArgs e)
    {
      if (T4.IsChecked)
      {
        trapNumber = 4;
        Globals.cleaningID = $"{strStore}{cleanDate}{trapNumber}";
        int exists = await CheckForInspection(Globals.cleaningID);
        if (exists == 1)
        {
          T4.IsChecked = false;
          Dispatcher.Dispatch(() =>
          {
            DisplayAlert("Interceptor 4", "Data has already been sumitted for this Interceptor for " + today, "OK");
          });
          trapNumber = trapNumber == 4 ? 0 : trapNumber;
        }
        if (exists == -1)
        {
          Dispatcher.Dispatch(() =>
          {
            DisplayAlert("Interceptor 4", "An Error occured checking for exising Interceptor data", "OK");
          });
          trapNumber = trapNumber == 4 ? 0 : trapNumber;
        }
      }
    }
    /// <summary>
    /// Yes path: the button becomes Continue and is enabled only when a trap is chosen and a photo
    /// is taken. For example, trap 2 with no photo leaves it red and disabled.
    /// </summary>
    private void ShowContinue(object sender, CheckedChangedEventArgs e)
    {
      if (CY.IsChecked)
      {
        fogBtn.Text = "Continue";
        warning.IsVisible = true;
        photoBtn.Text = "Picture of the Empty Interceptor";
        Reason.IsVisible = false;
        ReasonFrame.IsVisible = false;
        ReasonLabel.IsVisible = false;
        if (trapNumber != 0 && !string.IsNullOrEmpty(imageData))
        {
          fogBtn.TextColor = Colors.Green;
          fogBtn.IsEnabled = true;
        }
        else
        {
          fogBtn.TextColor = Colors.Red;
          fogBtn.IsEnabled = false;
        }
      }
    }

    /// <summary>
    /// No path: the button is enabled at once, and a missing trap or reason is caught later in
    /// OnFOGClicked.
    /// </summary>
    private void HideContinue(object sender, CheckedChangedEventArgs e)
    {
      if (CN.IsChecked)
      {
        fogBtn.Text = "Review and Submit Data";
        warning.IsVisible = false;
        photoBtn.Text = "Picture of the Interceptor";
        Reason.IsVisible = true;
        ReasonFrame.IsVisible = true;
        ReasonLabel.IsVisible = true;
        fogBtn.TextColor = Colors.Green;
        fogBtn.IsEnabled = true;
      }
    }

    /// <summary>
    /// Posts {"cleaningID": id} and returns the integer in the response body; callers treat 1 as
    /// already submitted. A non-success status, a network error or a body that is not an integer
    /// all give -1, because int.Parse sits inside the try.
    /// </summary>
    async static Task<int> CheckForInspection(string cleaningID)
    {
      try
      {
        using HttpClient client = new();
        var url = Globals.ServiceUrl("https://inspections.example/api/inspection/check");

        var inspection = new JsonObject();
        inspection.Add("cleaningID", cleaningID);
        var data = new StringContent(inspection.ToString(), System.Text.Encoding.UTF8, "application/json");
        var response = await client.PostAsync(url, data);
        if (response.IsSuccessStatusCode)
        {
          var responseData = await response.Content.ReadAsStringAsync();
          return int.Parse(responseData);
        }
        else
        {
          return -1;
        }
      }
      catch (Exception)
      {
        return -1;
      }
    }

    private void ShowKeyboardButton(object sender, EventArgs eventArgs)
    {
      hideKeyboardBtn.IsVisible = true;
    }

    /// <summary>
    /// Disabling and then re-enabling Reason drops its focus, which closes the soft keyboard.
    /// </summary>
    private void HideKeyboardClicked(object? sender, EventArgs e)
    {
      Reason.IsEnabled = false;
      Reason.IsEnabled = true;
      hideKeyboardBtn.IsVisible = false;
    }
    /// <summary>
    /// Does nothing on devices without capture support. The photo is downsized to at most 640
    /// pixels on its longer side. The raw bytes feed the on-screen preview, and the Base64 copy is
    /// what gets saved.
    /// </summary>
    private async void OnPhotoClicked(object sender, EventArgs e)
    {
      try
      {
        if (MediaPicker.Default.IsCaptureSupported)
        {
          FileResult? photo = null;
          // Hidden first, so a cancelled capture shows no earlier picture.
          cleanImage.IsVisible = false;
          photo = await MediaPicker.Default.CapturePhotoAsync();

          if (photo != null)
          {
            byte[] imageBytes;
            MemoryStream mStream;
            using (var stream = await photo.OpenReadAsync())
            {
              var IMAGE= Microsoft.Maui.Graphics.Platform.PlatformImage.FromStream(stream).Downsize(640);
              mStream = new MemoryStream();
              IMAGE.Save(mStream);
              imageBytes = IMAGE.AsBytes();
              imageData = IMAGE.AsBase64();
            }
            cleanImage.Source = ImageSource.FromStream(() => new MemoryStream(imageBytes));
            // The rotation affects only the preview, not the saved image data.
            cleanImage.Rotation = 90;
            cleanImage.IsVisible = true;
            fogBtn.TextColor = Colors.Green;
            fogBtn.IsEnabled = true;
          }
        }
      }
      catch (Exception)
      {
        // Any failure during capture or processing ends here with the same permissions message.
        await DisplayAlert("An Error Occurred", "Please make sure that the Camera Permissions for this App is enabled in Settings", "OK");
      }
    }

    private async void OnFOGClicked(object? sender, EventArgs e)
    {
      // When both the trap and the reason are missing, the two messages show one after the other.
      if ((CN.IsChecked && string.IsNullOrEmpty(Reason.Text)) || trapNumber == 0)
      {
        if (trapNumber == 0)
        {
          await DisplayAlert("Interceptor Number", "Select an Interceptor Number", "OK");
        }
        if (CN.IsChecked && string.IsNullOrEmpty(Reason.Text))
        {
          await DisplayAlert("Reason Required", "Enter a reason for Not Successful", "OK");
        }
      }
      else
      {
        // Rebuilt from the current trap, because a rejected check may have left Globals.cleaningID
        // holding another trap's ID.
        Globals.cleaningID = $"{strStore}{cleanDate}{trapNumber}";
        string cleanNum = CY.IsChecked ? "Yes" : "No";
        string reason = string.IsNullOrEmpty(Reason.Text) ? string.Empty : Reason.Text.Trim();

        // "0" means nothing has been saved yet in this visit.
        if (Globals.originalTrap == "0")
        {
          AppRepo.InsertRecord(Globals.cleaningID, Globals.strStore, trapNumber.ToString(), cleanNum, reason, Globals.currentLocation!, imageData, Globals.username!);
          Globals.originalTrap = trapNumber.ToString();
        }
        else
        {
          // When the user came back and picked a different trap, the existing row is moved to the
          // new ID and trap before the write below.
          if(!string.IsNullOrEmpty(oldID) && Globals.cleaningID != oldID)
          {
           AppRepo.UpdateCleaningIDAndTrap(Globals.cleaningID, trapNumber,oldID);
          }
          if (cleanNum.Equals("No"))
          {
            // A No result replaces the row outright, dropping any readings stored under it.
            AppRepo.RemoveInspectionRecord(Globals.cleaningID);
            AppRepo.InsertRecord(Globals.cleaningID, Globals.strStore, trapNumber.ToString(), cleanNum, reason, Globals.currentLocation!, imageData, Globals.username!);
          }
          else
          {
            // A "Yes" result keeps the later readings but overwrites the first-screen columns, with
            // a single space as the reason.
            AppRepo.UpdateRecord(Globals.cleaningID, Globals.strStore, trapNumber.ToString(), cleanNum, " ", Globals.currentLocation!, imageData, Globals.username!);
          }
        }

        if (cleanNum.Equals("Yes"))
        {
          await Navigation.PushAsync(new FOGPage());
        }
        else
        {
          // Marks the record as saved before leaving for the No summary page.
          Globals.originalTrap = trapNumber.ToString();
          await Navigation.PushAsync(new NotCleanedSubmit());
        }
      }
    }

    private async void OnQuitClicked(object sender, EventArgs e)
    {
      if (await DisplayAlert("Quit and Return", "All data will be lost !\n\n Proceed ? ", "Yes", "No"))
      {
        // Resets shared state. originalTrap returns to "0" so the next pass inserts instead of
        // updating.
        Globals.strStore = string.Empty;
        Globals.storeTraps = 0;
        Globals.cleaningID = string.Empty;
        Globals.originalTrap = "0";
        await Navigation.PopAsync();
      }
    }
  }
}
