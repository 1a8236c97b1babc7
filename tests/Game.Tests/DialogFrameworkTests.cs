/*
 * Checks the dialog manager's stacking and transition rules through the game's real scene. The
 * tests cover which dialogs are on screen and in what order, when a replaced dialog closes
 * relative to the next one opening, and when an ok or yes/no popup sends its command. A Recorder
 * component serves as the command target and notes whether a common popup was still active when
 * each command came. The last test works the spawn pool directly, including a row asked for before
 * the pool is ready.
 */
using System.Collections.Generic;
using System.Linq;
using Mivevik.SpawnSystem;
using UnityEngine;
using Xunit;

// The rules of BFWUIManager that every screen rests on, seen through the real scene.
public class DialogFrameworkTests : GameTest
{
    // Target of the popups' commands; notes each command and whether a common popup was still on screen.
    class Recorder : MonoBehaviour
    {
        public readonly List<string> Calls = new List<string>();

        void Note(string command)
        {
            // Looks at both common popups. A command that arrives while either one is still active
            // gets a suffix, so the exact comparisons below fail.
            bool shown = popup_okDialog.singleton.gameObject.activeSelf || popup_yesNoDialog.singleton.gameObject.activeSelf;
            Calls.Add(command + (shown ? " while the popup is shown" : ""));
        }

        /// <summary>
        /// Private, so they can only be reached by name, through the command strings the tests pass
        /// in.
        /// </summary>
        void onOk() { Note("onOk"); }
        void onYes() { Note("onYes"); }
        void onNo() { Note("onNo"); }
    }

    [Fact]
    public void Stack_puts_fixed_places_before_opening_order()
    {
        StartAtWelcome();
        UI.showOkDialog("Note", "Body");
        // With false, the dialogs already open stay open.
        UI.transitionToDialog(BFWUIManager.uiDialogs.aboutDialog, false);
        UI.transitionToDialog(BFWUIManager.uiDialogs.titleScreenDialog, false);
        Host.RunUntilIdle();
        // ok (place 0) stays on top of later dialogs; welcome (place 1) below those opened after it.
        Assert.Equal(new[] { "popup_okDialog", "popup_Title", "popup_about", "popup_Welcome" }, Headings());
    }

    [Fact]
    public void Overlay_keeps_open_dialogs_and_replace_closes_first()
    {
        StartAtWelcome();
        UI.transitionToDialog(BFWUIManager.uiDialogs.aboutDialog, false);
        Host.RunUntilIdle();
        Assert.Equal(new[] { "popup_about", "popup_Welcome" }, Headings());

        // Closes about and opens the privacy policy in its place. Welcome, below it, is left as it
        // was.
        UI.closeDialogThenOpenDialog(BFWUIManager.uiDialogs.aboutDialog, BFWUIManager.uiDialogs.privacyPolicyPopup);
        Host.RunUntilIdle();
        Assert.Equal(new[] { "popup_privacyPolicy", "popup_Welcome" }, Headings());
    }

    [Fact]
    public void Close_then_open_opens_only_after_the_close_transition_ended()
    {
        StartAtWelcome();
        GameObject welcome = GameObject.Find("popup_Welcome");
        UI.closeDialogThenOpenDialog(BFWUIManager.uiDialogs.welcomeDialog, BFWUIManager.uiDialogs.titleScreenDialog);
        // Right after the call the title is not open yet, because the close transition has to run
        // first.
        Assert.False(UI.isDialogOpen(BFWUIManager.uiDialogs.titleScreenDialog));
        Assert.True(RunUntil(() =>
        {
            // Checked on every step: welcome is never still active while the title counts as open.
            Assert.False(welcome.activeSelf && UI.isDialogOpen(BFWUIManager.uiDialogs.titleScreenDialog));
            return GameHost.IsIdle();
        }));
        Assert.Equal(new[] { "popup_Title" }, Headings());
    }

    [Fact]
    public void Ok_popup_sends_its_command_after_it_has_closed()
    {
        StartAtWelcome();
        Recorder target = new GameObject("target").AddComponent<Recorder>();
        UI.showOkDialog("Saved", "All done.", "onOk", target.gameObject);
        Host.RunUntilIdle();
        Assert.Contains("okBodyLabel: All done.", Host.Show());
        // No command is sent just because the popup is showing.
        Assert.Empty(target.Calls);

        // A tap that is taken answers with an empty string. By the time it returns, the popup has
        // closed and onOk has come exactly once.
        Assert.Equal("", Host.Execute("click popup_okDialog button_ok"));
        Assert.Equal(new[] { "onOk" }, target.Calls);
        Assert.Equal(new[] { "popup_Welcome" }, Headings());
    }

    [Theory]
    [InlineData("button_yes", "onYes")]
    [InlineData("button_no", "onNo")]
    public void Yes_no_popup_sends_the_chosen_command_after_it_has_closed(string button, string command)
    {
        StartAtWelcome();
        Recorder target = new GameObject("target").AddComponent<Recorder>();
        UI.showYesNoDialog("Leave?", "Sure?", "onYes", "onNo", target.gameObject);
        Host.RunUntilIdle();

        // Only the chosen button's command is sent, once, after the popup has closed.
        Assert.Equal("", Host.Execute("click popup_yesNoDialog " + button));
        Assert.Equal(new[] { command }, target.Calls);
        Assert.Equal(new[] { "popup_Welcome" }, Headings());
    }

    [Fact]
    public void Pools_list_each_row_once_and_hand_returned_rows_out_with_their_colliders_on()
    {
        StartAtWelcome();
        SpawnPoolOverlord overlord = SpawnPoolOverlord.singleton;
        // Reuses the first prefab of the scene's first pool, so the test pool makes real rows.
        GameObject prefab = overlord.masterPoolList[0].myPrefabs[0];
        SpawnPool pool = new GameObject("rows").AddComponent<SpawnPool>();
        pool.poolId = "rows";
        pool.poolSize = 1;
        pool.myPrefabs = new[] { prefab };
        // A row asked for while the pool is still making its first one.
        overlord.StartCoroutine(overlord.addSpawnPool(pool));
        GameObject row = overlord.getObjectFromPool("rows");
        Assert.True(RunUntil(() => pool.availablePoolEntries.Count > 0));
        // The row handed out early is not also left in the available list; the one available row
        // is a different object.
        Assert.NotSame(row, Assert.Single(pool.availablePoolEntries));

        // The row given back and fetched again by its prefab takes taps.
        overlord.returnObjectToPool(row);
        // Fetching twice by prefab puts the returned row back in use. Every BoxCollider under the
        // rows in use must then be enabled.
        pool.getSpecificObjFromPool(prefab);
        pool.getSpecificObjFromPool(prefab);
        Assert.All(pool.inUsePoolEntries.SelectMany(e => e.GetComponentsInChildren<BoxCollider>()), c => Assert.True(c.enabled));
    }
}
