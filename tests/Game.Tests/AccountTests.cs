/*
 * Drives the game through text commands given to Play (click, type, set, show), each naming a
 * popup and a control, and checks the dump that Play and Host.Show return, the open popups from
 * Headings (the top one first, as the assertions read) and PlayerPrefs. Other players act straight
 * against the server through Post, which blocks on each HTTP call. Tests that restart call
 * ResetEngine and start again, relying on what PlayerPrefs.Save wrote to the file.
 */
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// Issue 3's jobs: accounts and the city hub, played through the real scene against the server stand-in.
public class AccountTests : ServerTest
{
    // Another player, straight at the server: returns the reply (user, session_token).
    JObject Post(string path, object body)
    {
        // A new HttpClient is made and disposed for each call; .Result blocks the test thread
        // until the reply arrives, and a reply that is not a JSON object makes JObject.Parse
        // throw.
        using (HttpClient http = new HttpClient())
        {
            StringContent content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            return JObject.Parse(http.PostAsync(Server.BaseUrl + path, content).Result.Content.ReadAsStringAsync().Result);
        }
    }

    JObject Register(string name)
    {
        return Post("/Account/Register", new { Username = name, Email = name + "@example.com", Password = "secret1" });
    }

    void OpenLogin()
    {
        StartAtWelcome();
        Play("click popup_Welcome button_Login");
    }

    /// <summary>
    /// Signing up opens two tip popups over the hub (Welcome! and then Your City, as the hub test
    /// checks), so two ok clicks leave the hub as the only popup.
    /// </summary>
    void ToHub(string name, string password = "secret1")
    {
        SignUp(name, password);
        Play("click popup_Tips button_ok", "click popup_Tips button_ok");
    }

    public override void Dispose()
    {
        // FacebookId is static, so the value the Settings test sets would outlive this test
        // instance; it is cleared before the base teardown runs.
        SocialFacebookManager.FacebookId = null;
        base.Dispose();
    }

    [Fact]
    public void Register_lands_on_the_hub_with_the_new_name_and_cash()
    {
        SignUp("alice");
        // The cash label reads 100 right after registering, the same balance the bank tests start
        // from.
        string hub = Play("click popup_Tips button_ok", "click popup_Tips button_ok", "show");
        Assert.Contains("userNameLabel: alice", hub);
        Assert.Contains("userCashAmountLabel: 100", hub);
    }

    [Fact]
    public void Register_keeps_Done_disabled_on_a_mismatch_and_refuses_a_taken_name()
    {
        // Registering bob straight at the server first makes the name taken, so the sign-up below
        // fails only at its last step.
        Register("bob");
        StartAtWelcome();
        string info = Play("click popup_Welcome button_SignUp", "show");
        Assert.DoesNotContain("accountSecurityPasswordInput", info); // one panel at a time
        // At first only the account info panel is shown, so a tap on the security panel's Done
        // button is refused because it is hidden.
        Assert.Equal("tap ignored: popup_signUp.accountSecurityDoneButton is hidden", Play("click popup_signUp button_accountSecurity_Done"));
        // The passwords secret1 and secret2 differ, so Done is visible but stays disabled, and the
        // info panel with userNameInput is gone.
        string security = Play("type popup_signUp userNameInput bob", "type popup_signUp userEmailInput bob@example.com",
            "click popup_signUp button_accountInfo_Next", "set popup_signUp readTOSToggle true",
            "type popup_signUp accountSecurityPasswordInput secret1", "type popup_signUp accountSecurityPasswordConfirmInput secret2",
            "click popup_signUp input_accountSecurity_passwordConfirmInput", "show");
        Assert.Contains("accountSecurityDoneButton [button disabled]", security);
        Assert.DoesNotContain("userNameInput", security);
        Assert.StartsWith("tap ignored", Play("click popup_signUp button_accountSecurity_Done"));

        // Once the confirm field matches, Done is enabled; the server then refuses the taken name
        // and the failure shows in the ok dialog.
        string failed = Play("type popup_signUp accountSecurityPasswordConfirmInput secret1",
            "click popup_signUp input_accountSecurity_passwordConfirmInput", "click popup_signUp button_accountSecurity_Done", "show");
        Assert.Contains("okTitleLabel: Registration Failed", failed);
        Assert.Contains("already taken", failed);
    }

    [Fact]
    public void Login_sends_nothing_while_empty_refuses_a_wrong_password_and_lands_on_the_hub()
    {
        Register("carol");
        OpenLogin();
        // With both fields empty the Login button opens no dialog, and popup_Login stays the only
        // popup.
        Play("click popup_Login button_Login");
        Assert.Equal(new[] { "popup_Login" }, Headings());

        // A wrong password gives a Login Failed dialog, which is closed with its ok button before
        // the right password is typed.
        Assert.Contains("okTitleLabel: Login Failed", Play("type popup_Login usernameLabel carol",
            "type popup_Login passwordLabel wrong1", "click popup_Login button_Login", "show"));
        string hub = Play("click popup_okDialog button_ok", "type popup_Login passwordLabel secret1", "click popup_Login button_Login", "show");
        Assert.Contains("userNameLabel: carol", hub);
        // A successful login stores the user name under LoggedInUserName, the key the logout test
        // reads back as empty.
        Assert.Equal("carol", PlayerPrefs.GetString("LoggedInUserName"));
    }

    [Fact]
    public void A_second_start_with_saved_credentials_logs_in_by_itself()
    {
        ToHub("dave");
        // A tip since taken out of the library is skipped when the saved table is read.
        PlayerPrefs.SetString("TipsViewedTable", "|OldTip-1" + PlayerPrefs.GetString("TipsViewedTable"));
        // The table is one string with a '|' before each entry; Save writes the changed table to
        // the PlayerPrefs file, which outlives ResetEngine.
        PlayerPrefs.Save();
        ResetEngine();
        StartGame();
        // RunUntil waits for the login that needs no input; the hub must be open and GameHost
        // idle, so no request is still running when the dump is read.
        Assert.True(RunUntil(() => UI.isDialogOpen(BFWUIManager.uiDialogs.HUDMapHUD) && GameHost.IsIdle()));
        Assert.Contains("userNameLabel: dave", Host.Show());
        // The tips seen at the first start stay seen.
        Assert.Equal(new[] { "popup_mapHud" }, Headings());
    }

    [Fact]
    public void Get_help_needs_a_name_and_sends_the_reset_request()
    {
        OpenLogin();
        // An empty username gives an error dialog in place of a request; that dialog is closed
        // before the name is typed.
        Assert.Contains("okTitleLabel: Username is empty", Play("click popup_Login button_GetHelp", "show"));
        string sent = Play("click popup_okDialog button_ok", "type popup_Login usernameLabel erin", "click popup_Login button_GetHelp", "show");
        Assert.Contains("okTitleLabel: Request Received", sent);
        // Server.State records each forgot-password request, so the test checks that one arrived
        // for erin.
        Assert.Contains(Server.State.ForgotPasswordRequests, r => r.Username == "erin");
    }

    [Fact]
    public void Hub_shows_name_cash_the_first_tips_and_the_notification_badge()
    {
        SignUp("fay");
        Assert.Equal(new[] { "popup_Tips", "popup_mapHud" }, Headings());
        Assert.Contains("tipsTitleLabel: Welcome!", Host.Show());
        Assert.Contains("tipsTitleLabel: Your City", Play("click popup_Tips button_ok", "show"));
        string hub = Play("click popup_Tips button_ok", "show");
        Assert.Equal(new[] { "popup_mapHud" }, Headings());
        Assert.Contains("userNameLabel: fay", hub);
        Assert.Contains("userCashAmountLabel: 100", hub);
        // With no notifications, the badge count label is missing from the dump instead of showing
        // 0.
        Assert.DoesNotContain("notificationsCountLabel", hub);

        // gus sends the local user a direct message using the user id and session token from his
        // register reply; its text starts with the invite marker that the badge then counts.
        JObject gus = Register("gus");
        Post("/Chat/SendDirectMessage", new { _UserID = (int)gus["user"]["UserID"], _Token = (long)gus["session_token"],
            ToUserID = GameDataSource._userDataManager.LocalUser.UserId, Message = "@@FBFriendInvite:|fromUserId=" + gus["user"]["UserID"] + "|message=gus invites you" });
        // The message arrives asynchronously, so RunUntil polls the dump until the badge shows 1.
        Assert.True(RunUntil(() => Host.Show().Contains("notificationsCountLabel: 1")));
    }

    [Fact]
    public void My_account_changes_the_password_that_the_next_login_needs()
    {
        ToHub("hal");
        // With only the new password typed and the confirm field empty, Save Changes stays
        // disabled.
        Play("click popup_mapHud button_MyAccount", "type popup_myAccount passwordInput newpass1", "click popup_myAccount input_Password");
        Assert.Contains("saveChangesButton [button disabled]", Play("show"));
        Play("type popup_myAccount passwordConfirmInput newpass1", "click popup_myAccount input_confirmPassword",
            "click popup_myAccount button_saveChanges", "click popup_myAccount button_Logout", "click popup_Welcome button_Login",
            "type popup_Login usernameLabel hal", "type popup_Login passwordLabel secret1", "click popup_Login button_Login");
        // After the save and the logout, the old password secret1 opens an ok dialog; closing it
        // and typing newpass1 then reaches the hub.
        Assert.Contains("popup_okDialog", Headings());
        string hub = Play("click popup_okDialog button_ok", "type popup_Login passwordLabel newpass1", "click popup_Login button_Login", "show");
        Assert.Contains("userNameLabel: hal", hub);
    }

    [Fact]
    public void Settings_open_the_overlays_and_connect_and_disconnect_Facebook()
    {
        // The id is set before the game starts, and Dispose clears it after the test.
        SocialFacebookManager.FacebookId = "1001";
        ToHub("ivy");
        Play("click popup_mapHud button_MyAccount", "click popup_myAccount button_Settings");
        // Each pair is a Settings button and the overlay it opens; the overlay sits above
        // popup_Settings, and its Back button leaves Settings alone again.
        foreach (string[] overlay in new[] { new[] { "button_TOS", "popup_TermsAndConditions" },
            new[] { "button_privacyPolicy", "popup_privacyPolicy" }, new[] { "button_About", "popup_about" } })
        {
            Play("click popup_Settings " + overlay[0]);
            Assert.Equal(new[] { overlay[1], "popup_Settings" }, Headings());
            Play("click " + overlay[1] + " button_Back");
            Assert.Equal(new[] { "popup_Settings" }, Headings());
        }

        Assert.Contains("facebookToggleButtonLabel: Connect", Play("show"));
        // Settings is closed and reopened before the label is read, so Disconnect is what a
        // freshly opened Settings popup shows.
        string connected = Play("click popup_Settings button_FacebookToggle", "click popup_Settings button_Back", "click popup_myAccount button_Settings", "show");
        Assert.Contains("facebookToggleButtonLabel: Disconnect", connected);
        // Disconnecting shows a wait label first; RunUntil then waits until a single popup remains
        // and the label is back to Connect.
        Assert.Contains("waitLabel: Logging Out of Facebook...", Play("click popup_Settings button_FacebookToggle", "show"));
        Assert.True(RunUntil(() => Headings().Length == 1 && Host.Show().Contains("facebookToggleButtonLabel: Connect")));
    }

    [Fact]
    public void Log_out_returns_to_welcome_and_the_next_start_shows_welcome()
    {
        ToHub("jay");
        Play("click popup_mapHud button_MyAccount", "click popup_myAccount button_Logout");
        Assert.Equal(new[] { "popup_Welcome" }, Headings());
        // GetString gives "" for a missing key as well, so this passes whether logout empties the
        // key or removes it.
        Assert.Equal("", PlayerPrefs.GetString("LoggedInUserName"));
        ResetEngine();
        // Because the logout emptied the saved name, this second start has no credentials to log
        // in with.
        StartAtWelcome();
    }
}
