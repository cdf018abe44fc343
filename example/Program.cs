// The start: does the host's part as Unity would when it loads a scene. It builds the objects, gives them
// their inspector values, runs frames, makes the calls a flowchart or a button would, and prints what happens.
using System;
using UnityEngine;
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
