/*
 * Checks the rules under the jobs: how AppRepository treats record IDs, how resubmitting or
 * changing the trap replaces the saved record, how pages reload stored values (trimmed, or as
 * defaults when unknown) and which alerts appear when the server can't be reached. Some tests push
 * a page straight onto the navigation stack after setting Globals.cleaningID, then run show so the
 * page's loading finishes before the checks. Tests that point Globals.apiBaseUrl at an unused port
 * change state shared with every other test.
 */
using PhoneHost;
using WelleMex.DBHelpers;
using static WelleMex.Tests.TestApp;

namespace WelleMex.Tests;

/// <summary>The rules underneath the jobs: record keeping, reloads and error paths.</summary>
public class RuleTests
{
    [Fact]
    public void RepositoryKeepsIDsAndIgnoresUnknownOnes()
    {
        Start();
        var repo = new AppRepository(Globals.dbPathApp);
        // Two records for store 42 and user alex, differing only in ID and trap number.
        repo.InsertRecord("A", "42", "1", "Yes", "", null, "", "alex");
        repo.InsertRecord("B", "42", "2", "Yes", "", null, "", "alex");

        // The test expects this call to leave both traps as they were, 1 for A and 2 for B.
        repo.UpdateCleaningIDAndTrap("B", 2, "A");
        Assert.Equal("1", Record("A").trapNumber);
        Assert.Equal("2", Record("B").trapNumber);

        // ID C has no record: the updates touch 0 rows, and A's fog stays empty.
        repo.UpdateFOG("C", "100", "0", "0", "Yes", "");
        Assert.Equal(0, repo.UpdateNotes("C", "none"));
        Assert.Equal(0, repo.RemoveInspectionRecord("C"));
        Assert.Equal("", Record("A").fog);
    }

    [Fact]
    public void ResubmitReplacesRecordAndTrapChangeMovesIt()
    {
        // Submitting, going back, changing the reason and submitting again keeps one record under
        // the same ID, holding the newer reason.
        var phone = ToCleaning("1001").Run("tap T1", "tap CN", "type Reason gate locked", "tap fogBtn", "back", "type Reason owner absent", "tap fogBtn");
        Assert.Equal("owner absent", phone.Text("Reason"));
        Assert.Equal("owner absent", Record(CleaningID("01001", 1)).cleanedReason);

        // Changing to T2 removes the trap 1 record and saves trap 2 under its own ID with the
        // reason carried over.
        phone.Run("back", "tap T2", "tap fogBtn");
        Assert.Equal("2", phone.Text("Interceptor"));
        Assert.Null(Record(CleaningID("01001", 1)));
        Assert.Equal(("2", "owner absent"), (Record(CleaningID("01001", 2)).trapNumber, Record(CleaningID("01001", 2)).cleanedReason));

        // Switching to cleaned with a photo stores Yes, a single space as the reason and non-empty
        // image data.
        phone.Run("back", "tap CY", "tap photoBtn", "tap fogBtn");
        Assert.Equal(("Yes", " ", true), (Record().cleaned, Record().cleanedReason, Record().imageData.Length > 0));
    }

    /// <summary>Starts the app with a saved first-screen record as the current inspection.</summary>
    static (Phone, AppRepository) StartWithRecord(string cleaningID)
    {
        var phone = Start();
        var repo = new AppRepository(Globals.dbPathApp);
        repo.InsertRecord(cleaningID, "42", "1", "Yes", "", null, "", "alex");
        // Pages created after this load their values from this record.
        Globals.cleaningID = cleaningID;
        return (phone, repo);
    }

    [Fact]
    public void FogPageReloadsStoredReadingsAndTotalsUnreadableAsZero()
    {
        var (phone, repo) = StartWithRecord("F");
        // An empty fog reading and No for data entered, with a reason padded by spaces.
        repo.UpdateFOG("F", "", "70", "30", "No", " log book wet ");
        phone.Navigation.PushAsync(new FOGPage());
        phone.Run("show");
        Assert.True(phone.Find<RadioButton>("DEN").IsChecked);
        Assert.True(phone.Find<Editor>("NotEnteredReason").IsVisible);
        Assert.Equal("log book wet", phone.Find<Editor>("NotEnteredReason").Text);
        // The empty fog reading reloads as 0, and the reason comes back trimmed.
        Assert.Equal(("0", "70", "30"), (phone.Find<Entry>("fog").Text, phone.Find<Entry>("water").Text, phone.Find<Entry>("fats").Text));

        // With fog x and water 70 plus fats 30 reloaded, the total is 0.0 rather than 100: one
        // unreadable reading zeroes the whole total.
        phone.Run("type fog x", "tap repairsBtn");
        Assert.Equal("Readings Total =  0.0 %", phone.OpenAlert.Title);
    }

    [Fact]
    public void DeficienciesAndRepairsReloadUnknownValuesAsDefaults()
    {
        var (phone, repo) = StartWithRecord("D");
        repo.UpdateDeficiencies("D", "Seized", "N/A", "Cracked", "OK", "Missing", "OK", "OK", "Slow", "Yes", "");
        // Lowercase yes and Maybe are not known answers, so they reload as No, as DPBN and ADN
        // show.
        repo.UpdateRepairs("D", "yes", "Yes", "No", "Yes", "Maybe");

        phone.Navigation.PushAsync(new DeficienciesPage());
        phone.Run("show");
        Assert.All(new[] { "BD3", "FPD5", "GD1", "LD4", "DFD1", "OD1" }, name => Assert.True(phone.Find<RadioButton>(name).IsChecked, name));

        phone.Navigation.PushAsync(new RepairsPage());
        phone.Run("show");
        Assert.All(new[] { "DPBN", "DPAY", "DCN", "TLY", "ADN" }, name => Assert.True(phone.Find<RadioButton>(name).IsChecked, name));
    }

    [Fact]
    public void UnreachableServerGivesErrorAlerts()
    {
        var phone = ToCleaning("1001");
        // Nothing answers on port 1, so the trap check fails and shows its error alert.
        Globals.apiBaseUrl = "http://127.0.0.1:1";
        phone.Run("tap T1");
        Assert.Equal("An Error occured checking for exising trap data", phone.AlertMessage());

        phone = Start();
        Globals.apiBaseUrl = "http://127.0.0.1:1";
        phone.Run("type store 42", "tap StoreBtn");
        Assert.Equal("Error Getting Store Number 42 information", phone.AlertMessage());
        // Validate also fails against the unreachable server, with the title Error.
        phone.Run("answer OK", "tap SettingsBtn", "tap ValidateBtn");
        Assert.Equal("Error", phone.OpenAlert.Title);
    }
}
