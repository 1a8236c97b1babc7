extern alias server;
using System;
using System.Linq;
using Xunit;
using server::GameServer;

// Base of the tests that play against the server stand-in, started in-process on a free loopback port.
public abstract class ServerTest : GameTest
{
    protected readonly GameServerApp Server;

    protected ServerTest() : this(new ServerOptions())
    {
    }

    protected ServerTest(ServerOptions options)
    {
        Server = GameServerApp.Start("http://127.0.0.1:0", options);
    }

    protected override string Api
    {
        get { return Server.BaseUrl; }
    }

    // Runs the command lines as a player types them; returns what the last one printed.
    protected string Play(params string[] lines)
    {
        string output = "";
        foreach (string line in lines)
        {
            output = Host.Execute(line);
            Assert.False(output.StartsWith("error:") || output.StartsWith("exception"), line + " -> " + output);
        }
        return output;
    }

    // From a fresh start to the city hub as a newly registered player.
    protected void SignUp(string name, string password = "secret1")
    {
        StartAtWelcome();
        Play("click popup_Welcome button_SignUp",
            "type popup_signUp userNameInput " + name,
            "type popup_signUp userEmailInput " + name + "@example.com",
            "click popup_signUp button_accountInfo_Next",
            "type popup_signUp accountSecurityPasswordInput " + password,
            "type popup_signUp accountSecurityPasswordConfirmInput " + password,
            "set popup_signUp readTOSToggle true",
            "click popup_signUp toggle_accountSecurity_readAndUnderstood",
            "click popup_signUp button_accountSecurity_Done");
        Assert.True(RunUntil(() => UI.isDialogOpen(BFWUIManager.uiDialogs.HUDMapHUD) && GameHost.IsIdle()));
    }

    public override void Dispose()
    {
        base.Dispose();
        Server.Stop();
    }
}
