using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine's state is static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Base of the tests that run the game: a fresh engine, the game's static singletons cleared, and
// PlayerPrefs in a temp file of this test's own.
public abstract class GameTest : IDisposable
{
    protected readonly GameHost Host = new GameHost();
    protected readonly string PrefsFile = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N") + ".json");

    protected GameTest()
    {
        ResetEngine();
    }

    // As a new start of the app: an empty engine, the statics cleared and PlayerPrefs read again from the file.
    protected void ResetEngine()
    {
        EngineLoop.Reset();
        foreach (Assembly a in new[] { SceneBuilder.Game, typeof(SocialFacebookManager).Assembly })
        {
            foreach (FieldInfo f in a.GetTypes().Where(t => !t.ContainsGenericParameters).SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
            {
                if (!f.IsInitOnly && !f.IsLiteral && (typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType) || typeof(Delegate).IsAssignableFrom(f.FieldType)))
                    f.SetValue(null, null);
            }
        }
        SaveGameController.saveGameSystemInitialized = false;
        TipsController.tipsSystemInitalized = false;
        IAPController.IAPSystemInitialized = false;
        GoogleStore.ConfirmReceipt = null;
        PlayerPrefs.FilePath = PrefsFile;
    }

    protected BFWUIManager UI
    {
        get { return BFWUIManager.singleton; }
    }

    // No server runs in these tests; requests fail at once.
    protected virtual string Api
    {
        get { return "http://127.0.0.1:9"; }
    }

    protected void StartGame()
    {
        Host.Start(new HostOptions { Api = Api, PrefsFile = PrefsFile, FrameRate = 0f });
    }

    protected void StartAtWelcome()
    {
        StartGame();
        Assert.True(RunUntil(() => Headings().SequenceEqual(new[] { "popup_Welcome" }) && GameHost.IsIdle()));
    }

    protected bool RunUntil(Func<bool> done)
    {
        return EngineLoop.RunUntil(done, 10f);
    }

    // The open dialogs as `show` prints them, top first.
    protected string[] Headings()
    {
        return Host.Show().Split('\n').Where(l => l.Length > 0 && l[0] != ' ' && !l.StartsWith("map: ")).ToArray();
    }

    public virtual void Dispose()
    {
        EngineLoop.Reset();
        File.Delete(PrefsFile);
    }
}
