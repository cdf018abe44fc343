/*
 * Tests four small scene scripts by adding them to new objects and running frames. gif_anime swaps
 * a renderer's texture through its frames, and UGUIBgFit sizes a background and its canvas scaler
 * to the screen. The GameObject extension methods search an object, its parent and its children,
 * and DeletePlayerPrefs clears stored preferences once started.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EngineScriptTests : Scene
{
    [Fact]
    public void GifAnimeShowsTheFrameOfTheTimeAndLeavesTheTextureWithoutFrames()
    {
        var obj = new GameObject("anim");
        var renderer = obj.AddComponent<MeshRenderer>();
        var gif = obj.AddComponent<gif_anime>();
        var frames = new Texture2D[8];
        for (var i = 0; i < frames.Length; i++) frames[i] = new Texture2D(1, 1);
        gif.frames = frames;
        // After 2.35 seconds of game time, the eight-frame array is expected to show its last
        // frame.
        Host.Frame(2.35f);
        Assert.Same(frames[7], renderer.material.mainTexture);

        var still = new Texture2D(1, 1);
        renderer.material.mainTexture = still;
        // An empty frame array must leave whatever texture the material already had.
        gif.frames = new Texture2D[0];
        Host.Frame(0.1f);
        Assert.Same(still, renderer.material.mainTexture);
    }

    [Theory]
    [InlineData(2400, 1000, 2400f, 1200f, 2400f, 0f)]
    [InlineData(1080, 1920, 3840f, 1920f, 1920f, 1f)]
    public void UGUIBgFitFitsTheBackgroundToTheScreen(int width, int height, float sizeX, float sizeY, float reference, float match)
    {
        // For a 1000 by 500 background, a 2400 by 1000 screen is wider than 2 to 1, so the width
        // fits at 2400, the height follows at 1200 and match is 0. A 1080 by 1920 screen fits the
        // height at 1920, widening to 3840, with match 1. Each time the reference resolution takes
        // the fitted side on both axes.
        Screen.width = width;
        Screen.height = height;
        var canvas = new GameObject("Canvas");
        var scaler = canvas.AddComponent<CanvasScaler>();
        var bg = new GameObject("Bg");
        bg.transform.parent = canvas.transform;
        bg.AddComponent<UGUIBgFit>();
        bg.GetComponent<RectTransform>().sizeDelta = new Vector2(1000, 500);
        Host.Frame(0.02f);
        var size = bg.GetComponent<RectTransform>().sizeDelta;
        Assert.Equal((sizeX, sizeY), (size.x, size.y));
        Assert.Equal((reference, reference), (scaler.referenceResolution.x, scaler.referenceResolution.y));
        Assert.Equal(match, scaler.matchWidthOrHeight);
    }

    [Fact]
    public void GameObjectExtensionFindsOnTheObjectItsParentAndItsChildren()
    {
        var parent = new GameObject("parent");
        var obj = new GameObject("obj");
        var child = new GameObject("child");
        obj.transform.parent = parent.transform;
        child.transform.parent = obj.transform;
        Assert.Null(obj.GetComponentInParentAndChildren<Text>());

        // Each newly added component wins: the child's is returned only while the parent has none,
        // and the object's own beats the parent's.
        var onChild = child.AddComponent<Text>();
        Assert.Same(onChild, obj.GetComponentInParentAndChildren<Text>());
        var onParent = parent.AddComponent<Text>();
        Assert.Same(onParent, obj.GetComponentInParentAndChildren<Text>());
        var onObj = obj.AddComponent<Text>();
        Assert.Same(onObj, obj.GetComponentInParentAndChildren<Text>());

        var all = obj.GetComponentsInParentAndChildren<Text>();
        Assert.Contains(onObj, all);
        Assert.Contains(onParent, all);
        Assert.Contains(onChild, all);
    }

    [Fact]
    public void DeletePlayerPrefsClearsEveryKeyOnStart()
    {
        PlayerPrefs.SetInt("score", 3);
        PlayerPrefs.SetString("name", "a");
        new GameObject("clear").AddComponent<DeletePlayerPrefs>();
        // One frame lets the script's start run, after which both reads fall back to their
        // defaults.
        Host.Frame(0.02f);
        Assert.Equal(-1, PlayerPrefs.GetInt("score", -1));
        Assert.Equal("none", PlayerPrefs.GetString("name", "none"));
    }
}
