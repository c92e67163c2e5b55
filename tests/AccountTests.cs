/*
 * Drives the app with text commands and frames, as AppTest sets it up, to check registering,
 * logging in and buying against the in-process server. Each test registers a new user and then
 * moves from dialog to dialog. Register, Login and Then send their commands and wait until a
 * Confirm or MsgBox clone is found, and the test reads that dialog's text through Shown. Purchases
 * go through the Prime31 stub, which pays only while GoogleIAB.PaysForTests is set, and the tests
 * expect them to be credited once Server.AcceptsPurchases is also true. That flag is reset in
 * finally blocks because the server is one static instance shared by every test.
 */
using System;
using Prime31;
using UnityEngine;
using Xunit;

public class AccountTests : AppTest
{
    /// <summary>
    /// The server is shared by all tests, so each test needs an unused name, for example "user"
    /// followed by the first 8 hex digits of a new Guid, such as user3f2a9c1b.
    /// </summary>
    static string NewUser() { return "user" + Guid.NewGuid().ToString("N").Substring(0, 8); }

    /// <summary>
    /// Register and Then wait on this, so if a step ends without either dialog, RunUntil fails its
    /// assertion after ten seconds.
    /// </summary>
    static bool DialogShown { get { return GameObject.Find("Confirm(Clone)") != null || GameObject.Find("MsgBox(Clone)") != null; } }

    static void Register(string user)
    {
        // Either outcome ends in a dialog: a Confirm when the account is created, or a MsgBox when
        // creation fails.
        Do("Controller btnRegister", "NewUserName = " + user, "NewPassword = pw", "Email = " + user + "@example.org", "RegisterBox btnYesClicked");
        RunUntil(() => DialogShown);
    }

    /// <summary>Taps the dialog shown, then waits for the next one.</summary>
    static void Then(params string[] commands)
    {
        Do(commands);
        RunUntil(() => DialogShown);
    }

    static void Login(string user, string password)
    {
        Then("Controller btnLogin", "UserName = " + user, "Password = " + password, "LoginBox btnYesClicked");
    }

    [Fact]
    public void RegisterCreatesTheAccountAndOffersTokensOrSaysTheNameIsTaken()
    {
        string user = NewUser();
        Register(user + "&co");
        Assert.Equal("Account created successfully. Do you want to buy some Tokens to spend on map tiles?", Shown("Confirm(Clone)"));
        Assert.True(Account.LoggedIn);
        Do("Confirm(Clone) btnYesClick");
        // Answering yes to the token offer opens the file selector, which lists the token products
        // by name.
        Assert.Equal("tokens_20", GameObject.Find("tokens_20").GetComponent<FileSelectButton>().m_Label.text);

        // The '&' is sent as part of the name, so the plain name is still free.
        Do("FileSelector(Clone) btnCancelPressed", "Controller btnLogout");
        Register(user);
        // The plain name registers without error because the first account used the name with
        // "&co" appended.
        Assert.NotNull(GameObject.Find("Confirm(Clone)"));
        Do("Confirm(Clone) btnNoClick", "Controller btnLogout");
        // The same name a second time fails, and the app stays logged out.
        Register(user);
        Assert.Equal("Account Create Failed", Shown("Title"));
        Assert.Equal("User name already taken", Shown("Message"));
        Assert.False(Account.LoggedIn);
    }

    [Fact]
    public void LoginSucceedsAndLogsInAgainAtTheNextStart()
    {
        string user = NewUser();
        Register(user);
        Do("Confirm(Clone) btnNoClick", "Controller btnLogout");
        Assert.False(Account.LoggedIn);
        Login(user, "pw");
        Assert.Equal("Login Success", Shown("Title"));
        Assert.True(Account.LoggedIn);

        // Start reloads the scene over the same data folder. The login that follows therefore
        // comes from what was stored, and the five extra frames show that it opens no dialog.
        Start();
        RunUntil(() => Account.LoggedIn);
        Frames(5);
        Assert.False(DialogShown);
    }

    [Fact]
    public void LoginIsRefusedSendsNothingWithAnEmptyFieldAndExpiresAfter30Days()
    {
        string user = NewUser();
        Register(user);
        Do("Confirm(Clone) btnNoClick");
        Login(user, "wrong");
        Assert.Equal("Login Failed", Shown("Title"));
        Assert.Equal("Wrong user name or password", Shown("Message"));
        Assert.False(Account.LoggedIn);

        // With an empty password, LoggingIn stays false and the LoginBox stays open.
        Do("MsgBox(Clone) OnClickOk", "Controller btnLogin", "UserName = " + user, "Password = ", "LoginBox btnYesClicked");
        Assert.False(Account.LoggingIn);
        Assert.NotNull(GameObject.Find("LoginBox"));

        Login(user, "pw");
        // 31 days back is past the 30-day limit in the test's name. Save writes it before the
        // restart reads it.
        PlayerPrefs.SetString("accLastSynced", DateTime.Now.AddDays(-31).ToString());
        PlayerPrefs.Save();
        Start();
        Frames(5);
        Assert.False(Account.LoggingIn);
        Assert.Equal(string.Empty, Account.UserName);
    }

    [Fact]
    public void TokensAndPremiumAreUnpaidUnlessTheTestPaysAndTheServerAccepts()
    {
        Register(NewUser());
        // The stub declines because PaysForTests is still false.
        Then("Confirm(Clone) btnYesClick", "tokens_20 fileSelected True", "FileSelector(Clone) btnOKPressed");
        Assert.Equal("Purchase Failed", Shown("Title"));

        GoogleIAB.PaysForTests = true;
        // Now paid, but the server does not accept the purchase, so verification fails and the
        // balance stays 0.
        Then("MsgBox(Clone) OnClickOk", "Controller btnBuyTokensPressed", "tokens_20 fileSelected True", "FileSelector(Clone) btnOKPressed");
        Assert.Equal("Buy <color=#ffff80ff>tokens_20</color> Failed", Shown("Title"));
        Assert.Equal("Purchase could not be verified", Shown("Message"));
        Assert.Equal(0, Account.Balance);

        Server.AcceptsPurchases = true;
        try
        {
            Then("MsgBox(Clone) OnClickOk", "Controller btnBuyTokensPressed", "tokens_50 fileSelected True", "FileSelector(Clone) btnOKPressed");
            // The balance of 50 comes from this single tokens_50 purchase.
            Assert.Equal("Successfully bought <color=#ffff80ff>tokens_50</color>.\n Balance is now 50.\n Do you want to buy some map tiles now?", Shown("Confirm(Clone)"));
            Assert.Equal(50, Account.Balance);

            Then("Confirm(Clone) btnNoClick", "Controller btnBuyTokensPressed", "premium_upgrade fileSelected True", "FileSelector(Clone) btnOKPressed");
            Assert.Equal("Successfully upgraded to premium, restart the app to enjoy new features", Shown("Confirm(Clone)"));
            Do("Confirm(Clone) btnYesClick");
            Assert.True(Store.UpgradedToPremium);
            // Answering yes to the restart prompt leaves a quit request on the host.
            Assert.True(StandInHost.QuitRequested);
        }
        finally
        {
            Server.AcceptsPurchases = false;
        }
    }

    [Fact]
    public void TilesArePickedDraggedBoughtAndPrefetchedIntoBought()
    {
        Register(NewUser());
        Do("Confirm(Clone) btnNoClick", "Controller btnBuyTiles", "press Controller 360 640", "release Controller");
        // The -1 here and the 19 later are the balance (0, then 20) less the one tile picked.
        Assert.Equal("259,665,1,1", Account.TempTiles.TilesString);
        Assert.Equal(-1, Account.calcTilesBalance(false));

        // A drag of 200 pixels to the right moves the tile one column, from 259 to 260, and it
        // then sits at the middle of that cell (260.5, 665.5).
        Do("press BoughtTile(Clone) 360 640", "drag BoughtTile(Clone) 560 640", "release BoughtTile(Clone)");
        Assert.Equal("260,665,1,1", Account.TempTiles.TilesString);
        Assert.Equal(new Vector3(260.5f, 665.5f, 0), GameObject.Find("BoughtTile(Clone)").transform.position);
        Then("Controller btnSubmitTiles");
        Assert.Equal("Tiles Purchase Failed", Shown("Title"));
        Assert.Equal("Not enough tokens: 1 tiles for a balance of 0", Shown("Message"));

        GoogleIAB.PaysForTests = true;
        Server.AcceptsPurchases = true;
        try
        {
            Then("MsgBox(Clone) OnClickOk", "Controller btnBuyTokensPressed", "tokens_20 fileSelected True", "FileSelector(Clone) btnOKPressed");
        }
        finally
        {
            Server.AcceptsPurchases = false;
        }
        Assert.Equal(19, Account.calcTilesBalance(false));
        Do("Confirm(Clone) btnYesClick", "Controller btnSubmitTiles");
        // The folders hold the tile's column and row 260 and 665 divided by 100 (02_06) and by 10
        // (026_066). The file name carries them times 1000.
        string bought = System.IO.Path.Combine(DataPath, "maptiles", "bought", "50k", "02_06", "026_066", "map0260000_0665000_5.png");
        // Waits up to ten seconds for the prefetched file to appear.
        RunUntil(() => System.IO.File.Exists(bought));
        Assert.Equal("260,665,1,1", Account.BoughtTiles.TilesString);
        Assert.Equal(string.Empty, Account.TempTiles.TilesString);
        // Submitting keeps the balance at 19 while the tile moves from the temporary tiles to the
        // bought ones.
        Assert.Equal(19, Account.calcTilesBalance(true));
    }
}
