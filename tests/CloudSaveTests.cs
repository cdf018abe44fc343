/*
 * Tests how NiftyConnector copies encrypted PlayerPrefs values and the sub-story list to a cloud
 * object and back, and how SubStoryController keeps that list. The constructor empties the static
 * sub-story dictionary, wires a flowchart whose messages are recorded in heard, and loads five
 * save keys into the connector from JSON. Loading writes values back to PlayerPrefs before
 * LOAD_SUCCESS is sent. Failures show up as flowchart messages, logged text or the connector's
 * error message.
 */
using System.Collections.Generic;
using AvoEx;
using Fungus;
using UnityEngine;
using Xunit;

public class CloudSaveTests : Scene
{
    readonly SubStoryController story;
    readonly NiftyConnector cloud;
    readonly List<string> heard;

    public CloudSaveTests()
    {
        // The dictionary is static and would otherwise carry sub-stories over from the previous
        // test.
        SubStory.substoryDic.Clear();
        story = new GameObject("SubStory").AddComponent<SubStoryController>();
        var flowchart = new GameObject("Flowchart").AddComponent<Flowchart>();
        heard = Hear(flowchart, "SAVE_SUCCESS", "SAVE_ERROR", "SAVE_ERROR_NETWAOK_DISABLE", "LOAD_SUCCESS", "LOAD_ERROR", "LOAD_ERROR_NETWAOK_DISABLE");
        cloud = flowchart.gameObject.AddComponent<NiftyConnector>();
        cloud.flowchart = flowchart;
        cloud.substoryController = story;
        // The dataType values 0, 1 and 2 pair with the int, float and string values the load test
        // encrypts for coins, speed and name; missing has no stored value.
        JsonUtility.FromJsonOverwrite(@"{""ClassName"":""Save"",""Keys"":{""list"":[{""key"":""coins"",""dataType"":0},
            {""key"":""speed"",""dataType"":1},{""key"":""name"",""dataType"":2},{""key"":""missing"",""dataType"":0},{""key"":""substory"",""dataType"":2}]}}", cloud);
    }

    /// <summary>
    /// Matches the key form the connector reads, for example the active profile followed by _coins.
    /// </summary>
    static string Key(string key) => SetSaveProfile.saveProfile + "_" + key;

    [Fact]
    public void SubStoriesAreSetClearedAndRestoredFromTheirEncryptedList()
    {
        story.SetActive("hana", 1, true);
        story.SetActive("hana", 2, true);
        story.SetActive("ren", 3, true);
        story.SetActive("hana", 1, false);
        Assert.False(story.CheckActive("hana", 1));
        Assert.True(story.CheckActive("hana", 2));
        // Only hana 2 and ren 3 remain set, yet the stored list never holds the plain name, since
        // the list is kept encrypted.
        Assert.DoesNotContain("hana", PlayerPrefs.GetString("SUBSTORY_LIST"));

        // Feeding this text to ParseAndSetData after the dictionary is emptied rebuilds the same
        // active entries and leaves the cleared one off.
        var list = story.GetSubStoryListByString();
        SubStory.substoryDic.Clear();
        story.ParseAndSetData(list);
        Assert.True(story.CheckActive("hana", 2) && story.CheckActive("ren", 3));
        Assert.False(story.CheckActive("hana", 1));

        SubStory.substoryDic.Clear();
        // A newly added controller refills the shared dictionary from the stored list, which is
        // why the first controller sees ren 3 again.
        new GameObject("Next").AddComponent<SubStoryController>();
        Assert.True(story.CheckActive("ren", 3));
    }

    [Fact]
    public void SavedValuesAndSubStoriesComeBackOnLoad()
    {
        PlayerPrefs.SetString(Key("coins"), AesEncryptor.Encrypt(120));
        PlayerPrefs.SetString(Key("speed"), AesEncryptor.Encrypt(1.5f));
        PlayerPrefs.SetString(Key("name"), AesEncryptor.Encrypt("Hana"));
        story.SetActive("hana", 2, true);
        // A key with no stored value is logged and left out of the cloud object, so reading it
        // there throws, while the save still succeeds.
        Assert.Contains("Key[missing]の値が保存されていません。", Log(cloud.SaveData));
        Assert.Equal(new[] { "SAVE_SUCCESS" }, heard);
        Assert.Throws<KeyNotFoundException>(() => cloud.ncmbObj["missing"]);
        var id = cloud.GetObjectId();
        Assert.Equal(id, PlayerPrefs.GetString("objectId"));

        PlayerPrefs.SetString(Key("coins"), AesEncryptor.Encrypt(0));
        PlayerPrefs.SetString(Key("speed"), AesEncryptor.Encrypt(0f));
        PlayerPrefs.SetString(Key("name"), AesEncryptor.Encrypt(""));
        story.SetActive("hana", 2, false);
        // The flowchart reads a value as soon as it hears LOAD_SUCCESS; "missing" was left out of the save.
        var coinsOnSuccess = 0;
        // Reading coins inside the LOAD_SUCCESS handler proves the values are back in PlayerPrefs
        // before the message goes out.
        var reader = cloud.gameObject.AddComponent<MessageReceived>();
        reader.message = "LOAD_SUCCESS";
        reader.block = () => coinsOnSuccess = AesEncryptor.DecryptInt(PlayerPrefs.GetString(Key("coins")));
        cloud.LoadData(id);
        Assert.Equal("LOAD_SUCCESS", heard[1]);
        Assert.Equal(120, coinsOnSuccess);
        Assert.Equal(120, AesEncryptor.DecryptInt(PlayerPrefs.GetString(Key("coins"))));
        Assert.Equal(1.5f, AesEncryptor.DecryptFloat(PlayerPrefs.GetString(Key("speed"))));
        Assert.Equal("Hana", AesEncryptor.DecryptString(PlayerPrefs.GetString(Key("name"))));
        Assert.True(story.CheckActive("hana", 2));
    }

    [Fact]
    public void NoNetworkUnknownObjectAndEmptyKeysAreReported()
    {
        Application.internetReachability = NetworkReachability.NotReachable;
        cloud.SaveData();
        cloud.LoadData("any");
        Assert.Equal(new[] { "SAVE_ERROR_NETWAOK_DISABLE", "LOAD_ERROR_NETWAOK_DISABLE" }, heard);

        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        // With the network back, an id the cloud does not hold gives LOAD_ERROR, and the error
        // message names that id.
        cloud.LoadData("unknown");
        Assert.Equal("LOAD_ERROR", heard[2]);
        Assert.Contains("unknown", cloud.GetErrorMessage());

        JsonUtility.FromJsonOverwrite(@"{""Keys"":{""list"":[]}}", cloud);
        Assert.Contains("NiftyConnectorのKeysが設定されていません。", Log(() => { cloud.SaveData(); cloud.LoadData("any"); }));
        // An empty Keys list only logs its message for both calls, so the count stays at the three
        // messages heard above.
        Assert.Equal(3, heard.Count);
    }
}
