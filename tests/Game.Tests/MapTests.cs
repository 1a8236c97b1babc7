using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The city map scene (touch, camera, day and night, building overlays), the loading dialog, the UI helpers and
// the screens that only the scene opens. Screen points: the map camera shows x -6.67..6.67, y -5..5 on 1024x768.
public class MapTests : ServerTest
{
    const string LeaderboardHall = "205 230", ContestHall = "666 230";

    static T Find<T>(string path) where T : Component
    {
        string[] names = path.Split('/');
        Transform root = EngineLoop.SceneRoots.First(r => r.name == names[0]).transform;
        return (names.Length == 1 ? root : root.Find(path.Substring(names[0].Length + 1))).GetComponent<T>();
    }

    static Transform MapCamera { get { return Find<Transform>("Map/MapCamera"); } }

    void ToHub(string name)
    {
        SignUp(name);
        while (UI.isDialogOpen(BFWUIManager.uiDialogs.HUDGameTip))
            Play("click popup_Tips button_ok");
    }

    void Tap(string point)
    {
        Play("mouse down " + point, "mouse up " + point);
    }

    // Drags the pointer by dx pixels and waits until the camera has eased onto its new place; returns the places seen.
    float[] Drag(float dx)
    {
        float from = dx < 0 ? 1000 : 20;
        float target = Mathf.Clamp(MapCamera.position.x + -(dx * 0.01f), -10f, 10f);
        Play("mouse down " + from + " 600", "mouse move " + (from + dx) + " 600", "mouse up " + (from + dx) + " 600");
        List<float> seen = new List<float>();
        Assert.True(RunUntil(() => { seen.Add(MapCamera.position.x); return MapCamera.position.x == target; }));
        return seen.ToArray();
    }

    [Fact]
    public void Tapping_a_building_opens_its_dialog()
    {
        ToHub("tapper");
        int blocked = 0, unblocked = 0;
        TouchInputBlockAssist.enableInputBlocking += () => blocked++;
        TouchInputBlockAssist.disableInputBlocking += () => unblocked++;
        Transform hall = Find<Transform>("Map/Contest hall");
        Play("mouse down " + ContestHall);
        // TouchInputDemo grows the pressed building by half; the agent holds the touch.
        Assert.Equal(1.5f, hall.localScale.x);
        Assert.True(hall.GetComponent<TouchInputAgent>().isBeingTouched);
        Assert.Equal(666f, hall.GetComponent<TouchInputAgent>().lastScreenTouchPoint.x);
        Play("mouse up " + ContestHall);
        Assert.Equal(1f, hall.localScale.x);
        Assert.False(hall.GetComponent<TouchInputAgent>().isBeingTouched);
        Assert.True(RunUntil(() => GameHost.IsIdle() && Headings().Contains("popup_contests")));
        Assert.DoesNotContain("popup_mapHud", Headings());
        // Nothing of NGUI was under the pointer: the map was never blocked.
        Assert.Equal(0, blocked);
        Assert.True(unblocked > 0);
    }

    [Fact]
    public void Dragging_pans_the_map_and_eases()
    {
        StartAtWelcome();
        // 200 pixels to the left move the camera 2 units to the right, over several physics steps.
        float[] seen = Drag(-200);
        Assert.Equal(2f, MapCamera.position.x);
        Assert.Matches(@"\nmap: camera x 2\.0, time \d+\.\d\d h, sky \(0\.\d\d, 0\.\d\d, 0\.\d\d\), lights off$", Play("show"));
        Assert.Contains(seen, x => x > 0f && x < 2f);
        Drag(100);
        Assert.Equal(1f, MapCamera.position.x, 3);
        // Moves in quick succession add up while the map lags behind them.
        Play("mouse down 1000 600", "mouse move 900 600", "mouse move 800 600", "mouse move 700 600", "mouse up 700 600");
        Assert.True(RunUntil(() => Math.Abs(MapCamera.position.x - 4f) < 0.001f));
    }

    [Fact]
    public void Day_and_night_follow_the_clock()
    {
        StartAtWelcome();
        MapDayNightCycle cycle = Find<MapDayNightCycle>("Map/MapCamera");
        SpriteRenderer sky = Find<SpriteRenderer>("Map/Sky");
        Color noon = sky.color;
        float start = cycle.currentTime;
        Play("wait 1");
        // The scene's clock runs 0.1 hours a second; the sky moves from noon blue towards the dusk key.
        Assert.InRange(cycle.currentTime - start, 0.05f, 0.3f);
        Assert.True(sky.color.r > noon.r && sky.color.b < noon.b);
        Assert.True(Find<CC_HueSaturationValue>("Map/MapCamera").value < 0f);
    }

    [Fact]
    public void Ui_helpers_work_in_the_scene()
    {
        StartAtWelcome();
        // The follow marker finds the map camera for the building's layer and the UI camera for its own.
        UIFollowTargetControllable marker = Find<UIFollowTargetControllable>("UI Root/Building marker");
        marker.setTarget(Find<Transform>("Map/Leaderboard hall"));
        Assert.Same(Find<Camera>("Map/MapCamera"), marker.gameCamera);
        Assert.Same(Find<Camera>("UI Root/Camera"), marker.uiCamera);

        // The pulser grows its object up to a quarter and back until it is removed.
        Transform pulse = Find<Transform>("UI Root/Building marker/Pulse");
        float largest = 1f;
        EngineLoop.RunUntil(() => (largest = Math.Max(largest, pulse.localScale.x)) > 1.2f, 3f);
        Assert.InRange(largest, 1.2f, 1.25f);
        pulse.GetComponent<UIObjectPulser>().removePulser();
        Play("wait 0.1");
        Assert.Equal(1f, pulse.localScale.x);

        // Half the load shows half the ticks, one a physics step.
        TickLoadingBar ticks = Find<TickLoadingBar>("UI Root/Loading ticks");
        ticks.updateLoadPercent(0.5f);
        Func<int> shown = () => ticks.GetComponentsInChildren<Transform>().Count(t => t.name.StartsWith("tick0"));
        Assert.True(RunUntil(() => shown() == 26));
        Play("wait 0.2");
        Assert.Equal(26, shown());

        // The device layouts apply their templates to the objects tagged NGUIAutoPosition.
        PosAndSizePerDeviceTester layouts = Find<PosAndSizePerDeviceTester>("UI Root/Device layouts");
        layouts.testiPad();
        Assert.Equal(new Vector3(1.2f, 1.2f, 1f), marker.transform.localScale);
        Assert.Equal(new Vector3(0f, 1f, 0f), marker.transform.localPosition);
        layouts.testiPhone4();
        Assert.Equal(0.8f, marker.transform.localScale.x);

        // Suspend and resume reach the watcher's events; Helpshift was installed and opens FAQ sections.
        string events = "";
        ApplicationSuspendWatcher.applicationDidSuspend += () => events += "suspend ";
        ApplicationSuspendWatcher.applicationResumedFromSuspend += () => events += "resume";
        EngineLoop.SendApplicationPause(true);
        EngineLoop.SendApplicationPause(false);
        Assert.Equal("suspend resume", events);
        TextWriter stderr = Console.Error;
        StringWriter log = new StringWriter();
        Console.SetError(log);
        try { HelpshiftManager.ShowFAQSection(HelpshiftManager.FaqEntries.SigningUp); }
        finally { Console.SetError(stderr); }
        Assert.Contains("show FAQ section 3", log.ToString());
    }

    [Fact]
    public void Loading_dialog_loads_the_map_and_opens_the_hub()
    {
        ToHub("loader");
        MapCameraDrag oldMap = Find<MapCameraDrag>("Map/MapCamera");
        UI.closeOpenDialog(BFWUIManager.uiDialogs.HUDMapHUD);
        Host.RunUntilIdle();
        dialog_loading.singleton.populateDialog(SceneBuilder.MapLevel);
        UI.transitionToDialog(BFWUIManager.uiDialogs.loadingDialog, false);
        Assert.True(RunUntil(() => UI.isDialogOpen(BFWUIManager.uiDialogs.HUDMapHUD) && GameHost.IsIdle()));
        string screen = Host.Show();
        Assert.Contains("progressBar [progress]: 1", screen);
        Assert.Equal("popup_mapHud", Headings()[0]);
        // The stock ticker of the loading screen holds 30 pooled rows.
        Assert.Equal(30, Find<MarketboardPanel>("UI Root/dialog_loading/Stock ticker").GetComponentsInChildren<MarketboardStockEntry>().Length);
        // The level replaced the map; the hub's overlays follow the new buildings, and taps reach them.
        Assert.True(oldMap == null);
        Assert.Same(Find<Transform>("Map/Leaderboard hall"), popup_mapHud.singleton.contestInteraction1.target);
        Tap(ContestHall);
        Assert.True(RunUntil(() => GameHost.IsIdle() && Headings().Contains("popup_contests")));
    }

    [Fact]
    public void Screens_only_the_scene_opens()
    {
        ToHub("visitor");
        Tap(LeaderboardHall);
        Assert.True(RunUntil(() => GameHost.IsIdle() && Headings().Contains("popup_Leaderboard")));
        string board = Host.Show();
        Assert.Contains("leaderboardGrid [20 rows]", board);
        string[] places = board.Split('\n').Where(l => l.Contains("placeLabel:")).Select(l => l.Split(':')[1].Trim()).ToArray();
        Assert.Equal(Enumerable.Range(1, 20).Select(i => i.ToString()), places);

        popup_HelpDialog.singleton.populateDialog("How contests work", "Help");
        UI.transitionToDialog(BFWUIManager.uiDialogs.HUDHelpPopup, false);
        Host.RunUntilIdle();
        Assert.Contains("titleLabel: Help", Host.Show());
        Play("click popup_HelpDialog button_Close");
        UI.transitionToDialog(BFWUIManager.uiDialogs.HUDShareSellingConfirmation, false);
        Host.RunUntilIdle();
        Assert.Equal("popup_shareSellingConfirmation", Headings()[0]);
        Play("click popup_shareSellingConfirmation button_Yes");
        Assert.Equal(new[] { "popup_Leaderboard" }, Headings());
        Play("click popup_Leaderboard button_Back");
        Assert.Equal(new[] { "popup_mapHud" }, Headings());
    }

    [Fact]
    public void Camera_stays_within_its_limits()
    {
        StartAtWelcome();
        float[] seen = Drag(-900).Concat(Drag(-900)).Concat(Drag(-500)).ToArray();
        Assert.Equal(10f, MapCamera.position.x);
        Assert.True(seen.Max() <= 10f);
        seen = Drag(900).Concat(Drag(900)).Concat(Drag(900)).ToArray();
        Assert.Equal(-10f, MapCamera.position.x);
        Assert.True(seen.Min() >= -10f);
    }

    [Fact]
    public void Sky_blends_between_keyframes_and_lights_follow_the_clock()
    {
        StartAtWelcome();
        MapDayNightCycle cycle = Find<MapDayNightCycle>("Map/MapCamera");
        SpriteRenderer sky = Find<SpriteRenderer>("Map/Sky");
        Camera lights = Find<Camera>("Map/Lights");
        CC_HueSaturationValue hsv = Find<CC_HueSaturationValue>("Map/MapCamera");
        MapDayNightCycle.skyColor[] keys = cycle.skyColorList;
        cycle.timeTransitionSpeed = 10f;
        Action<int, float> blendOf = (k, tolerance) =>
        {
            float t = cycle.currentTime, p = (t - keys[k].time) / (keys[k + 1].time - keys[k].time);
            Color expected = Color.Lerp(keys[k].color, keys[k + 1].color, p);
            Assert.InRange(sky.color.r - expected.r, -tolerance, tolerance);
            Assert.InRange(sky.color.b - expected.b, -tolerance, tolerance);
        };

        Assert.True(RunUntil(() => cycle.currentTime >= 3f));
        blendOf(0, 0.001f);
        Assert.False(lights.enabled);
        Assert.InRange(hsv.hue, cycle.midnightHue, cycle.noonHue - 0.1f);
        Assert.True(RunUntil(() => cycle.currentTime >= 9f));
        blendOf(1, 0.05f);
        Assert.True(lights.enabled);
        Assert.True(RunUntil(() => cycle.currentTime >= 20f));
        blendOf(3, 0.05f);
        Assert.False(lights.enabled);
        // At 24.9 the clock wraps to noon and starts from the first key again.
        Assert.True(RunUntil(() => cycle.currentTime < 1f));
        Assert.Equal(keys[0].time, cycle.transitionfromColor.time);
        Assert.Equal(keys[1].time, cycle.transitionToColor.time);
        // Setting the sky to 15 h puts the clock there and blends from the midnight key to the evening key.
        cycle.setSkyColorAtTime(15f);
        Assert.Equal(15f, cycle.currentTime);
        Assert.True(RunUntil(() => cycle.currentTime >= 16f));
        blendOf(2, 0.001f);
    }

    [Fact]
    public void Overlays_show_only_while_their_building_is_in_view()
    {
        ToHub("watcher");
        popup_mapHud hud = popup_mapHud.singleton;
        Func<BuildingInteraction, bool> shown = b => b.transform.GetChild(0).gameObject.activeSelf;
        Host.RunUntilIdle();
        Assert.True(shown(hud.contestInteraction1));
        Assert.False(shown(hud.contestInteraction3));
        Drag(-900);
        Drag(-200);
        Host.RunUntilIdle();
        Assert.False(shown(hud.contestInteraction1));
        Assert.True(shown(hud.contestInteraction3));
        // Without disableIfInvisible only a target behind a perspective camera hides it.
        hud.contestInteraction1.disableIfInvisible = false;
        Host.RunUntilIdle();
        Assert.True(shown(hud.contestInteraction1));
    }
}
