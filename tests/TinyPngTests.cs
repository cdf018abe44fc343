/*
 * Runs the image compression example end to end. The example object gets a renderer, the example
 * component and the thread component found on it or its children, and then a simulated Start click
 * sets compression going. A successful run shows as the thread comparing equal to null and the
 * renderer showing a 64 by 48 texture. Without an API key, neither changes.
 */
using System;
using System.IO;
using System.Threading;
using BrainBit.TinyPNG;
using UnityEngine;
using Xunit;

public class TinyPngTests : Scene
{
    readonly ScriptingExample example;
    readonly MeshRenderer renderer;
    readonly TinyPngThread thread;

    public TinyPngTests()
    {
        // dataPath points at the Assets folder four levels above the test output directory.
        Application.dataPath = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../002_Serialize/Assets"));
        var obj = new GameObject("Example");
        renderer = obj.AddComponent<MeshRenderer>();
        example = obj.AddComponent<ScriptingExample>();
        thread = example.GetComponentInChildren<TinyPngThread>();
    }

    void ClickStart(int waitFrames)
    {
        Host.Frame(0.1f);
        Host.Click("Start");
        // Polls up to waitFrames times, 20 ms apart, and stops once thread compares equal to null.
        for (var i = 0; i < waitFrames && thread != null; i++) { Thread.Sleep(20); Host.Frame(0.1f); }
        Host.Frame(0.1f);
    }

    [Fact]
    public void StartCompressesTheImageAndShowsItOnTheRenderer()
    {
        example.ApiKey = "api-key";
        ClickStart(200);
        // Uses == rather than Assert.Null so that the component's own equality decides.
        Assert.True(thread == null);
        var texture = renderer.material.mainTexture;
        Assert.Equal((64, 48), (texture.width, texture.height));
    }

    [Fact]
    public void StartWithoutAnApiKeyDoesNothing()
    {
        ClickStart(10);
        Assert.True(thread != null);
        Assert.Null(renderer.material.mainTexture);
    }
}
