// The start: does the host's part as Unity would when it loads a scene. It builds the objects, gives them
// their inspector values, runs frames, makes the calls a flowchart or a button would, and prints what happens.
using System;
using System.IO;
using System.Threading;
using AvoEx;
using Fungus;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// Frame animation: three frames at 10 fps on a MeshRenderer.
var anim = new GameObject("Anim");
anim.AddComponent<MeshRenderer>();
var gif = anim.AddComponent<gif_anime>();
gif.frames = new[] { new Texture2D(4, 4) { name = "frame0" }, new Texture2D(4, 4) { name = "frame1" }, new Texture2D(4, 4) { name = "frame2" } };
Host.Frame(0.25f);
Console.WriteLine($"gif_anime: at {Time.time}s the renderer shows {anim.GetComponent<Renderer>().material.mainTexture.name}");
Host.Quit();

// Background fit: a 1000x500 background under a CanvasScaler on a 1080x1920 screen.
Screen.width = 1080;
Screen.height = 1920;
var canvas = new GameObject("Canvas");
var scaler = canvas.AddComponent<CanvasScaler>();
var bg = new GameObject("Bg");
bg.transform.parent = canvas.transform;
bg.AddComponent<UGUIBgFit>();
var rect = bg.GetComponent<RectTransform>();
rect.sizeDelta = new Vector2(1000, 500);
Host.Frame(0.02f);
Console.WriteLine($"UGUIBgFit: sizeDelta {rect.sizeDelta}, referenceResolution {scaler.referenceResolution}, matchWidthOrHeight {scaler.matchWidthOrHeight}");
Host.Quit();

// Clear saved data.
PlayerPrefs.SetInt("score", 5);
new GameObject("Clear").AddComponent<DeletePlayerPrefs>();
Host.Frame(0.02f);
Console.WriteLine($"DeletePlayerPrefs: score after Start = {PlayerPrefs.GetInt("score", -1)}");
Host.Quit();

// Real-time timers: a 2-second timer named "Bonus" that the flowchart waits for, stopped and restarted.
var flow = new GameObject("Flowchart");
var flowchart = flow.AddComponent<Flowchart>();
var bonus = flow.AddComponent<MessageReceived>();
var bonusDone = false;
bonus.message = "Bonus";
bonus.block = () => { bonusDone = true; Console.WriteLine("flowchart: the Bonus block runs"); };
var timers = new GameObject("Timers").AddComponent<SetTimer>();
timers.flowchart = flowchart;
timers.Set(0, 0, 2, "Bonus");
timers.StartTimer("Bonus");
Host.Frame(0.1f);
timers.StopTimer("Bonus");
Thread.Sleep(300);
timers.RestartTimer("Bonus");
Console.WriteLine($"SetTimer: Bonus restarted, running {timers.isRunning("Bonus")}");
for (var i = 0; i < 40 && !bonusDone; i++) { Thread.Sleep(100); Host.Frame(0.1f); }
Console.WriteLine($"SetTimer: Bonus ended, running {timers.isRunning("Bonus")}");

// Repeat banner: shown while no timer runs, hidden while it runs.
var repeat = new GameObject("Repeat").AddComponent<RepeatBannerTimer>();
repeat.setTimer = timers;
var banner = new GameObject("Banner");
repeat.StartTimer(0, 0, 5, "Repeat", banner);
Console.WriteLine($"RepeatBannerTimer: first start, banner shown {banner.activeSelf}");
repeat.RestartTimer("Repeat", banner);
Console.WriteLine($"RepeatBannerTimer: restarted, banner shown {banner.activeSelf}, timer running {timers.isRunning("Repeat")}");

// Recovery counter: one point a second up to 5, also for the time the app is away.
var text = new GameObject("Stamina").AddComponent<Text>();
var recovery = text.gameObject.AddComponent<RecoveryTimer>();
recovery.seconds = 1;
recovery.max = 5;
recovery.key = "stamina";
recovery.textObject = text;
recovery.counting = true;
for (var i = 0; i < 25; i++) Host.Frame(0.1f);
Console.WriteLine($"RecoveryTimer: after 2.5 s the Text shows {text.text}");
Host.Pause(true);
Thread.Sleep(2100);
Host.Pause(false);
Console.WriteLine($"RecoveryTimer: after 2 s away the Text shows {text.text}");
Host.Quit();

// Sale banner: network time from the time server's replacement, one sale term around today and one weekend window.
using (var timeServer = new TimeServer())
{
    DateTimeNist.Url = timeServer.Url;
    Console.WriteLine($"DateTimeNist: now in Japan {DateTimeNist.Now}");
    var sale = new GameObject("Sale").AddComponent<BannerTimer>();
    sale.banner = new GameObject("SaleBanner");
    JsonUtility.FromJsonOverwrite($@"{{""saleDateTerms"":[{{""startDateTime"":{{""date"":""{DateTime.Now.AddDays(-1):yyyy/MM/dd}"",""time"":""00:00""}},
        ""endDateTime"":{{""date"":""{DateTime.Now.AddDays(1):yyyy/MM/dd}"",""time"":""23:59""}}}}],
        ""saleDayOfWeek"":[{{""dayOfWeek"":{{""Saturday"":true,""Sunday"":true}},""startTime"":""10:00"",""endTime"":""20:00""}}]}}", sale);
    Console.WriteLine($"BannerTimer: SetBannerVisible {sale.SetBannerVisible()}, banner shown {sale.banner.activeSelf}");
    Host.Quit();
}

// Substory unlocks and cloud save and load: values written as a Fungus save would, saved, changed, loaded back.
var story = new GameObject("SubStory").AddComponent<SubStoryController>();
story.SetActive("hana", 1, true);
story.SetActive("hana", 2, true);
story.SetActive("ren", 1, true);
var cloudFlowchart = new GameObject("CloudFlowchart").AddComponent<Flowchart>();
Hear(cloudFlowchart, "SAVE_SUCCESS", "SAVE_ERROR", "LOAD_SUCCESS", "LOAD_ERROR");
var cloud = cloudFlowchart.gameObject.AddComponent<NiftyConnector>();
cloud.flowchart = cloudFlowchart;
cloud.substoryController = story;
JsonUtility.FromJsonOverwrite(@"{""ClassName"":""SaveData"",""Keys"":{""list"":[{""key"":""coins"",""dataType"":0},
    {""key"":""speed"",""dataType"":1},{""key"":""name"",""dataType"":2},{""key"":""substory"",""dataType"":2}]}}", cloud);
void Save(int coins, float speed, string name)
{
    PlayerPrefs.SetString(SetSaveProfile.saveProfile + "_coins", AesEncryptor.Encrypt(coins));
    PlayerPrefs.SetString(SetSaveProfile.saveProfile + "_speed", AesEncryptor.Encrypt(speed));
    PlayerPrefs.SetString(SetSaveProfile.saveProfile + "_name", AesEncryptor.Encrypt(name));
}
void Show(string when) => Console.WriteLine($"NiftyConnector {when}: coins {AesEncryptor.DecryptInt(PlayerPrefs.GetString("_coins"))}, " +
    $"speed {AesEncryptor.DecryptFloat(PlayerPrefs.GetString("_speed"))}, name '{AesEncryptor.DecryptString(PlayerPrefs.GetString("_name"))}', substories {story.GetSubStoryListByString()}");
Save(120, 1.5f, "Hana");
Show("before the save");
cloud.SaveData();
Console.WriteLine($"NiftyConnector: saved as objectId {cloud.GetObjectId()}");
Save(0, 0f, "");
story.SetActive("ren", 1, false);
Show("after changes");
cloud.LoadData(cloud.GetObjectId());
Show("after the load");
Host.Quit();

// In-app purchases: two products; the store stand-in answers unpaid.
var shopFlowchart = new GameObject("ShopFlowchart").AddComponent<Flowchart>();
Hear(shopFlowchart, "coins_SUCCESS", "coins_FAIL", "INIT_FAIL", "NETWORK_ENABLE");
var shop = shopFlowchart.gameObject.AddComponent<PurchaseController>();
shop.flowchart = shopFlowchart;
JsonUtility.FromJsonOverwrite(@"{""itemList"":{""list"":[{""Id"":""coins"",""productType"":0},{""Id"":""noads"",""productType"":1}]}}", shop);
Host.Frame(0.1f);
shop.Purchase("coins");
Console.WriteLine($"PurchaseController: GetErrorMessage {shop.GetErrorMessage()}");
Host.Quit();

// Loading screen: two loading images and one animation prefab (kept under an inactive holder, as an asset).
var loader = new GameObject("Loader").AddComponent<LoadingImageController>();
var logos = new GameObject[2];
for (var i = 0; i < logos.Length; i++)
{
    logos[i] = new GameObject("Logo" + (i + 1));
    logos[i].SetActive(false);
}
var prefabs = new GameObject("Prefabs");
prefabs.SetActive(false);
var spinner = new GameObject("Spinner");
spinner.transform.parent = prefabs.transform;
spinner.AddComponent<Animation>();
loader.useImage = loader.useAnimation = true;
loader.loadingImageList = Array.ConvertAll(logos, logo => logo.AddComponent<Image>());
loader.animationPrefabList = new[] { spinner };
Host.Frame(0.1f);
loader.LoadScene("Title");
var shown = Array.Find(logos, logo => logo.activeSelf)?.name ?? UnityEngine.Object.FindObjectOfType<Animation>().gameObject.name;
Console.WriteLine($"LoadingImageController: loading {shown}, active scene '{SceneManager.GetActiveScene().name}'");
for (var i = 0; i < 20; i++) Host.Frame(0.25f);
var playing = UnityEngine.Object.FindObjectOfType<Animation>() != null;
Console.WriteLine($"LoadingImageController: active scene '{SceneManager.GetActiveScene().name}', loading image shown {Array.Exists(logos, logo => logo.activeSelf) || playing}");
Host.Quit();

// TinyPNG: the Start button compresses the example image, which then shows on the object's renderer.
Application.dataPath = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../002_Serialize/Assets"));
var pngObject = new GameObject("TinyPngExample");
var pngRenderer = pngObject.AddComponent<MeshRenderer>();
var pngExample = pngObject.AddComponent<ScriptingExample>();
pngExample.ApiKey = "example-api-key";
Host.Frame(0.1f);
Host.Click("Start");
for (var i = 0; i < 200 && pngRenderer.material.mainTexture == null; i++) { Thread.Sleep(20); Host.Frame(0.1f); }
var shownTexture = pngRenderer.material.mainTexture;
Console.WriteLine($"ScriptingExample: the renderer shows a {shownTexture?.width}x{shownTexture?.height} texture");
Host.Quit();

// Handlers on the flowchart's object that print each message they hear.
static void Hear(Flowchart flowchart, params string[] messages)
{
    foreach (var message in messages)
    {
        var handler = flowchart.gameObject.AddComponent<MessageReceived>();
        handler.message = message;
        handler.block = () => Console.WriteLine($"flowchart hears {message}");
    }
}
