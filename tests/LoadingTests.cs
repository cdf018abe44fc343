/*
 * Tests LoadingImageController: loading a scene shows exactly one loading image or a copy of an
 * animation prefab, loads the named scene and then removes the loading display. The Load helper
 * calls LoadScene and pumps frames while capturing the log text, which the tests search for
 * messages. One theory covers the expansion files that must be present in, or fetched into, a
 * temporary folder before the scene may load.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class LoadingTests : Scene
{
    readonly LoadingImageController loader;
    readonly Image[] images;

    public LoadingTests()
    {
        loader = new GameObject("Loader").AddComponent<LoadingImageController>();
        images = new[] { Logo("Logo1"), Logo("Logo2") };
        loader.useImage = true;
        loader.loadingImageList = images;
    }

    static Image Logo(string name)
    {
        var logo = new GameObject(name);
        // Logos start inactive, so the single active image after LoadScene can only be the one the
        // controller showed.
        logo.SetActive(false);
        return logo.AddComponent<Image>();
    }

    string Load(string scene)
    {
        Host.Frame(0.25f);
        return Log(() =>
        {
            loader.LoadScene(scene);
            Assert.Single(images, i => i.gameObject.activeSelf);
            // Twenty rounds of a 10 ms sleep and a 0.25 s frame give the load 5 seconds of game
            // time, plus some real time, to finish before the callers check the scene.
            for (var i = 0; i < 20; i++) { Thread.Sleep(10); Host.Frame(0.25f); }
        });
    }

    [Fact]
    public void LoadSceneShowsALoadingImageLoadsTheSceneAndHidesTheImage()
    {
        Load("Title");
        Assert.Equal("Title", SceneManager.GetActiveScene().name);
        Assert.DoesNotContain(images, i => i.gameObject.activeSelf);
        Assert.Equal(1, PlayerPrefs.GetInt(LoadingImageController.KEY_NEXTSCENE_EXISTS));
    }

    [Fact]
    public void AnimationPrefabIsCopiedPlayedAndDestroyed()
    {
        var prefabs = new GameObject("Prefabs");
        // The prefab sits under an inactive parent, and FindObjectOfType skips inactive objects,
        // so the lookup below can only find the controller's copy.
        prefabs.SetActive(false);
        var prefab = new GameObject("Anim");
        prefab.transform.parent = prefabs.transform;
        new GameObject("Body").AddComponent<Animation>().transform.parent = prefab.transform;
        loader.useImage = false;
        loader.useAnimation = true;
        loader.animationPrefabList = new[] { prefab };
        Host.Frame(0.25f);
        loader.LoadScene("Title");
        var copy = UnityEngine.Object.FindObjectOfType<Animation>();
        Assert.True(copy.isPlaying);
        Assert.Equal("Anim(Clone)", copy.transform.parent.gameObject.name);
        Frames(20, 0.25f);
        // Unity's overloaded equality reports a destroyed object as null, though the C# reference
        // itself is still set.
        Assert.True(copy == null);
    }

    [Theory]
    [InlineData("main patch", true, true, "")]
    [InlineData("main", true, true, "the licence server refused the key")]
    [InlineData("", true, false, "[Dialog] Expansion files are missing [OK]")]
    [InlineData(null, true, false, "[Dialog] Expansion files are missing [OK]")]
    [InlineData("main patch", false, false, "[Dialog] Expansion files are missing [OK]")]
    public void ExpansionFilesAreFoundOrFetchedBeforeTheSceneLoads(string files, bool network, bool loads, string logged)
    {
        string folder = null;
        // Null leaves no folder at all, while an empty string creates a folder with no files in
        // it.
        if (files != null)
        {
            folder = Directory.CreateTempSubdirectory().FullName;
            foreach (var kind in files.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                File.WriteAllText(Path.Combine(folder, kind + ".1.com.example.game.obb"), kind);
        }
        GooglePlayDownloader.ExpansionFolder = folder;
        Application.internetReachability = network ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
        loader.useOBBDownloader = true;
        loader.licenseKey = "licence-key";
        // The 0.05 s timeout ends well inside the 5 s of frames that Load pumps.
        loader.timeoutSecond = 0.05f;
        loader.errorMessage = "Expansion files are missing";

        // The scene name is the files text plus the network flag, for example main patchTrue. In
        // the data, both files load the scene, main alone logs the licence refusal and still
        // loads, and no files, no folder or no network show the dialog and stay put.
        Assert.Contains(logged, Load(files + network));
        Assert.Equal(loads, SceneManager.GetActiveScene().name == files + network);
        Assert.DoesNotContain(images, i => i.gameObject.activeSelf);
    }

    [Fact]
    public void NoImagesAndNoAnimationsRejectTheIndex()
    {
        loader.loadingImageList = new Image[0];
        Host.Frame(0.25f);
        // With image mode on but an empty image list, LoadScene logs that no loading image was
        // found.
        Assert.Contains("LoadingImageController: 対象となるローディング画像が見つかりません。", Log(() => loader.LoadScene("Title")));
    }
}
