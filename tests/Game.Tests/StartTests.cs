/*
 * Starts the game through the test host and checks which dialogs head the screen stack. With
 * nothing saved it shows landing, then a wait popup, then welcome. With a user name and password
 * in PlayerPrefs it opens login instead of welcome.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void Start_shows_landing_then_the_wait_popup_then_welcome()
    {
        StartGame();
        Assert.Equal(new[] { "dialog_Landing" }, Headings());
        Assert.True(RunUntil(() => Headings().FirstOrDefault() == "popup_wait"));
        Assert.True(RunUntil(() => Headings().SequenceEqual(new[] { "popup_Welcome" })));
    }

    [Fact]
    public void Start_opens_login_instead_of_welcome_when_credentials_are_saved()
    {
        // The credentials are written and saved before StartGame, so startup already finds them.
        PlayerPrefs.SetString("LoggedInUserName", "ann");
        PlayerPrefs.SetString("LoggedInUserPassword", "secret");
        PlayerPrefs.Save();
        StartGame();
        Assert.True(RunUntil(() => UI.isDialogOpen(BFWUIManager.uiDialogs.loginDialog)));
        Assert.False(UI.isDialogOpen(BFWUIManager.uiDialogs.welcomeDialog));
        Assert.Contains("popup_Login", Headings());
    }
}
