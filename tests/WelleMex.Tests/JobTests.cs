using PhoneHost;
using WelleMex.DBHelpers;
using static WelleMex.Tests.TestApp;

namespace WelleMex.Tests;

/// <summary>One test a job, from the app's start as a technician goes.</summary>
public class JobTests
{
    [Fact]
    public void StartEnablesEnterOnlyWithASavedUser()
    {
        // With no saved user StoreBtn is disabled; the default start, which has one, enables it.
        Assert.False(Start(user: null).Find<Button>("StoreBtn").IsEnabled);
        Assert.True(Start().Find<Button>("StoreBtn").IsEnabled);
    }

    [Fact]
    public void SettingsValidateAsksTheServer()
    {
        // The server accepts Sam Lee with pin 9876 and rejects 1111, so the Valid and Not Valid
        // titles come from its answer.
        var phone = Start(user: null).Run("tap SettingsBtn", "type username Sam Lee", "type pin 9876", "tap ValidateBtn");
        Assert.Equal("Valid", phone.OpenAlert.Title);
        phone.Run("answer OK", "type pin 1111", "tap ValidateBtn");
        Assert.Equal("Not Valid", phone.OpenAlert.Title);
        // Typing the pin with no text empties it, which gives a message instead of either title.
        phone.Run("answer OK", "type pin", "tap ValidateBtn");
        Assert.Equal("Please enter a Name and Pin", phone.AlertMessage());
    }

    [Fact]
    public void SettingsUpdateSavesOneUserAndReturns()
    {
        // A first user is saved here so the second Update shows whether it replaces the first.
        var phone = Start(user: null).Run("tap SettingsBtn", "type username alex", "type pin 1234", "tap UpdateBtn", "answer OK");
        phone.Run("tap SettingsBtn", "type username Sam", "type pin 9876", "tap UpdateBtn");
        Assert.Equal("Update Successful", phone.AlertMessage());
        phone.Run("answer OK");
        Assert.IsType<MainPage>(phone.CurrentPage);
        Assert.True(phone.Find<Button>("StoreBtn").IsEnabled);
        // Two updates leave exactly one saved user, and the typed Sam comes back lowercased as
        // sam.
        var user = Assert.Single(new AppRepository(Globals.dbPathApp).GetCurrentUser());
        Assert.Equal(("sam", "9876"), (user.name, user.pin));
    }

    [Fact]
    public void StoreLookupConfirmsTheStoreThenOpensCleaning()
    {
        var phone = Start().Run("tap StoreBtn");
        Assert.Equal("Please enter a Store Number", phone.AlertMessage());
        // Store 7 is unknown to the server, while 0042 finds store 42, so leading zeros don't stop
        // the lookup.
        phone.Run("answer OK", "type store 7", "tap StoreBtn");
        Assert.Equal("Store Number 7 was not found", phone.AlertMessage());
        phone.Run("answer OK", "type store 0042", "tap StoreBtn");
        Assert.Contains("Main Street Grill", phone.AlertMessage());
        phone.Run("answer Yes");
        Assert.IsType<CleaningPage>(phone.CurrentPage);
        // Confirming store 42 with Yes leaves its trap count, 1, in Globals.storeTraps.
        Assert.Equal(1, Globals.storeTraps);

        // With a wrong saved pin the Yes still ends in Not Valid and MainPage stays shown, so the
        // user is checked after the store is confirmed.
        phone = Start(pin: "9999").Run("type store 42", "tap StoreBtn", "answer Yes");
        Assert.Equal("Not Valid", phone.OpenAlert.Title);
        Assert.IsType<MainPage>(phone.CurrentPage);
    }

    [Fact]
    public void CleaningPageChecksTrapAndReasonAndQuits()
    {
        // A kept upload for trap 2 of store 2020 is expected to disable T2; the ID uses the store
        // padded to five digits, 02020.
        Post("/api/inspection/dataupload", $"{{\"cleaningID\": \"{CleaningID("02020", 2)}\"}}");
        var phone = ToCleaning("2020");
        Assert.True(phone.Find<RadioButton>("T1").IsEnabled);
        Assert.False(phone.Find<RadioButton>("T2").IsEnabled);
        Assert.False(phone.Find<RadioButton>("T4").IsVisible);

        // Choosing Not cleaned with no trap and no reason, fogBtn reports the missing trap first
        // and, after that is answered, the missing reason.
        phone.Run("tap CN", "tap fogBtn");
        Assert.Equal("Select an Interceptor Number", phone.AlertMessage());
        phone.Run("answer OK");
        Assert.Equal("Enter a reason for Not Successful", phone.AlertMessage());
        // A chosen trap alone is not enough: the reason is still missing.
        phone.Run("answer OK", "tap T1", "tap fogBtn");
        Assert.Equal("Enter a reason for Not Successful", phone.AlertMessage());

        // Quitting with Yes returns home and clears the store held in Globals.strStore.
        phone.Run("answer OK", "tap quitBtn", "answer Yes");
        Assert.IsType<MainPage>(phone.CurrentPage);
        Assert.Equal("", Globals.strStore);
    }

    [Fact]
    public void PhotoShowsPreviewAndEnablesContinue()
    {
        var phone = ToCleaning("42");
        // fogBtn stays disabled until a photo has been taken.
        Assert.False(phone.Find<Button>("fogBtn").IsEnabled);
        phone.Run("tap photoBtn");
        Assert.True(phone.Find<Image>("cleanImage").IsVisible);
        Assert.True(phone.Find<Button>("fogBtn").IsEnabled);
    }

    [Fact]
    public void NotCleanedRecordIsReviewedAndUploaded()
    {
        // Not cleaned with a reason skips the readings and opens NotCleanedSubmit, which shows
        // Successful and Acquired as No.
        var phone = ToCleaning("31337").Run("tap T1", "tap CN", "type Reason locked door", "tap fogBtn");
        Assert.IsType<NotCleanedSubmit>(phone.CurrentPage);
        Assert.Equal(("31337", "1", "No", "locked door", "No"),
            (phone.Text("StoreNumber"), phone.Text("Interceptor"), phone.Text("Successful"), phone.Text("Reason"), phone.Text("Acquired")));

        UploadAndReturn(phone, CleaningID("31337", 1));
    }

    [Fact]
    public void FogReadingsMustTotalOneHundred()
    {
        // Tapping the fog entry leaves it empty on a fresh record.
        var phone = ToFog().Run("tap fog");
        Assert.Equal("", phone.Find<Entry>("fog").Text);
        phone.Run("type fog 50", "tap repairsBtn");
        // A reading of 50 alone gives the title with two spaces before 50, and the page stays on
        // FOGPage.
        Assert.Equal("Readings Total =  50 %", phone.OpenAlert.Title);
        phone.Run("answer OK");
        Assert.IsType<FOGPage>(phone.CurrentPage);

        // 50 + 30.5 + 19.5 = 100, so repairsBtn moves on to DeficienciesPage and the readings are
        // stored as typed, with Yes for data entered.
        phone.Run("type water 30.5", "type fats 19.5", "tap repairsBtn");
        Assert.IsType<DeficienciesPage>(phone.CurrentPage);
        var record = Record();
        Assert.Equal(("50", "30.5", "19.5", "Yes"), (record.fog, record.water, record.fats, record.dataEntered));
    }

    [Fact]
    public void DeficienciesAreSavedAndShownAgain()
    {
        // The double space after OE reaches the editor as a leading space and Phone.Do's Trim
        // drops the trailing one, yet the note is saved as cracked lid with neither.
        var phone = ToDeficiencies().Run("tap BD2", "tap LFD4", "tap DFD2", "tap OD1", "type OE  cracked lid ", "tap submitBtn");
        var record = Record();
        Assert.Equal(("Broken", "OK", "Missing", "Flush", "Yes", "cracked lid"),
            (record.baffle, record.flowPlate, record.lidFastener, record.drainsFlowing, record.otherDeficiency, record.notes));

        // Going back reloads the choices and the trimmed note from the saved record.
        phone.Run("back");
        Assert.IsType<DeficienciesPage>(phone.CurrentPage);
        Assert.True(phone.Find<RadioButton>("BD2").IsChecked);
        Assert.True(phone.Find<RadioButton>("LFD4").IsChecked);
        Assert.True(phone.Find<RadioButton>("OD1").IsChecked);
        Assert.Equal("cracked lid", phone.Find<Editor>("OE").Text);
    }

    [Fact]
    public void RepairsAreSavedAndReload()
    {
        // DPBY and TLN change two answers; the other three keep the values the page starts with.
        var phone = ToRepairs().Run("tap DPBY", "tap TLN", "tap deficienciesBtn");
        var record = Record();
        Assert.Equal(("Yes", "No", "Yes", "No", "Yes"), (record.pestsBefore, record.pestsAfter, record.debrisCleaned, record.trapLid, record.alarmDoor));

        phone.Run("back");
        Assert.True(phone.Find<RadioButton>("DPBY").IsChecked);
        Assert.True(phone.Find<RadioButton>("TLN").IsChecked);
    }

    [Fact]
    public void SubmitShowsAndUploadsTheWholeRecord()
    {
        // T3 with a photo, fog 050 plus water 50 and no fats make 100, then DEN with a reason and
        // BD3; the submit page is expected to show 050 as 50, the empty fats as 0, the photo as
        // Acquired Yes and BD3 as Seized.
        var phone = ToCleaning("31337").Run("tap T3", "tap photoBtn", "tap fogBtn", "type fog 050", "type water 50", "tap DEN", "type NotEnteredReason no book",
            "tap repairsBtn", "tap BD3", "tap submitBtn", "tap deficienciesBtn");
        Assert.IsType<SubmitPage>(phone.CurrentPage);
        Assert.Equal(("31337", "3", "Yes", "Yes", "50", "50", "0"),
            (phone.Text("StoreNumber"), phone.Text("Interceptor"), phone.Text("Successful"), phone.Text("Acquired"), phone.Text("Grease"), phone.Text("Liquids"), phone.Text("Solids")));
        Assert.Equal(("No", "no book", "Seized", "OK", "No", "Yes"),
            (phone.Text("DataEntered"), phone.Text("NotReason"), phone.Text("Baffle"), phone.Text("Drain"), phone.Text("PestsBefore"), phone.Text("Alarmed")));

        // Lengthening the base URL makes the upload fail with Update Failed; it is reset from
        // INSPECTION_API_URL, the variable MauiProgram reads, before the retry that must succeed.
        Globals.apiBaseUrl += "/down";
        phone.Run("tap submitBtn");
        Assert.Equal("Update Failed", phone.AlertMessage());
        Globals.apiBaseUrl = Environment.GetEnvironmentVariable("INSPECTION_API_URL");
        UploadAndReturn(phone.Run("answer OK"), CleaningID("31337", 3));
    }

    static void UploadAndReturn(Phone phone, string cleaningID)
    {
        // After the submit, the server's check route answers 1 only for a cleaningID it has kept
        // an upload for, which proves the record arrived under that ID.
        phone.Run("tap submitBtn");
        Assert.Equal("Update Successful", phone.AlertMessage());
        Assert.Equal("1", Post("/api/inspection/check", $"{{\"cleaningID\": \"{cleaningID}\"}}"));
        phone.Run("answer OK", "tap homeBtn");
        Assert.IsType<MainPage>(phone.CurrentPage);
    }

    [Fact]
    public void HideKeyboardButtonShowsWhileEditingReasons()
    {
        // The hide keyboard button shows only while a reason editor has focus, and tapping it both
        // hides it and takes the focus away.
        var phone = ToCleaning("42").Run("tap CN", "focus Reason");
        Assert.True(phone.Find<Button>("hideKeyboardBtn").IsVisible);
        phone.Run("tap hideKeyboardBtn");
        Assert.False(phone.Find<Button>("hideKeyboardBtn").IsVisible);
        Assert.False(phone.Find<Editor>("Reason").IsFocused);

        // FOGPage keeps the same rule for NotEnteredReason, which appears once DEN is chosen.
        phone = ToFog().Run("tap DEN", "focus NotEnteredReason");
        Assert.True(phone.Find<Button>("hideKeyboardBtn").IsVisible);
        phone.Run("tap hideKeyboardBtn");
        Assert.False(phone.Find<Button>("hideKeyboardBtn").IsVisible);
        Assert.False(phone.Find<Editor>("NotEnteredReason").IsFocused);
    }
}
