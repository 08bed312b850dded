// Each test starts from a fresh engine, as the player does at launch: no objects, no scenes, the game's statics reset,
// and PlayerPrefs in a file of its own.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
    readonly string prefsFile = Path.Combine(Path.GetTempPath(), "trails-test-prefs-" + Guid.NewGuid().ToString("N") + ".json");

    protected GameTest()
    {
        PlayerPrefs.filePath = prefsFile;
        Resources.assetsPath = null;
        Engine.Reset();
        Engine.ResetStatics(typeof(DecalProjector).Assembly);
        Scenes.Register();
    }

    public void Dispose()
    {
        Engine.Reset();
        File.Delete(prefsFile);
    }
}
