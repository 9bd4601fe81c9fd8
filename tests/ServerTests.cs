/*
 * Tests run a logged-out phone against the server at localhost, which AtTheServer sets. LogIn
 * fills in the credentials and returns the resulting screen. Together they check login refusals,
 * an unreachable server, and that sync returns only the logged-in user's entries.
 */
using Xunit;

public class ServerTests
{
    static PhoneSession AtTheServer()
    {
        var phone = PhoneSession.Start(savedUser: false);
        phone.Do("tap Server Settings", "type txtServer localhost", "tap Save Settings");
        return phone;
    }

    static string LogIn(PhoneSession phone, string user, string password) =>
        phone.Do("type txtUserName " + user, "type txtPassword " + password, "tap Login", "show");

    [Fact]
    public void LogInTakesAUserOfTheServerAndRefusesTheRest()
    {
        var phone = AtTheServer();
        Assert.Contains("lblErrorMessage: Please enter your credentials", LogIn(phone, "ann", ""));
        Assert.Contains("lblErrorMessage: Error: Incorrect Username/Password combination", LogIn(phone, "ann", "wrong"));
        // "Ann" logs in as ann, so the user name is matched without regard to case.
        Assert.Contains("== Logged in as ann [LogOut]", LogIn(phone, "Ann", "ann123"));
    }

    [Fact]
    public void LogInWithTheServerOutOfReachAsksForTheInternet()
    {
        var phone = PhoneSession.Start(savedUser: false);
        // No server address was saved, so the login can't reach one and asks for the internet.
        Assert.Contains("alert: Error: Please ensure you're connected to the internet [Ok]", LogIn(phone, "ann", "ann123"));
    }

    [Fact]
    public void SyncSendsTheEntriesAndTakesBackTheServersJobsAndOnlyItsUsersEntries()
    {
        var phone = AtTheServer();
        LogIn(phone, "bob", "bob123");
        Assert.Contains("[J-100, J-200, J-300]", phone.Do("select listView 0", "tap Add New Activity", "pick entrytype Field", "show"));
        phone.Do("pick FieldType Billable", "pick pJobNumber J-200", "type editorDescription bob's work", "time tpStartTime 05:00", "time tpStopTime 05:30", "tap Save", "back", "tap LogOut");
        // Logging out after the save sends bob's entry and leaves nothing stored on the phone.
        Assert.Empty(PhoneSession.Stored(0));
        Assert.DoesNotContain("bob's work", LogIn(phone, "ann", "ann123"));
        phone.Do("tap LogOut");
        // Bob's entry comes back from the server, while ann's login above did not receive it.
        Assert.Contains("05:00-05:30 Billable J-200: bob's work", LogIn(phone, "bob", "bob123"));
    }
}
