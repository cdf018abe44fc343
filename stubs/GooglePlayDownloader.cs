// Plain stand-in of the Google Play OBB downloader plugin (a device and store plugin, not rebuilt). The host
// sets the expansion folder; FetchOBB puts the game's licence key to the licence server's stand-in, which
// always refuses, so nothing is downloaded.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

public static class GooglePlayDownloader
{
    /// <summary>Set by the host; null when the device has no storage for expansion files.</summary>
    public static string ExpansionFolder;

    public static string GetExpansionFilePath() => ExpansionFolder;
    public static string GetMainOBBPath(string path) => Find(path, "main.*.obb");
    public static string GetPatchOBBPath(string path) => Find(path, "patch.*.obb");

    static string Find(string path, string pattern) => Directory.Exists(path) ? Directory.GetFiles(path, pattern).FirstOrDefault() : null;

    public static void FetchOBB()
    {
        // The plugin reads the key that the game keeps in LoadingImageController, which is in the game's own assembly.
        var key = (string)Type.GetType("LoadingImageController, 002_Serialize").GetProperty("LicenseKey").GetValue(null);
        if (!LicenceServer.Allows(key)) Debug.Log("GooglePlayDownloader: the licence server refused the key; nothing is downloaded.");
    }

    /// <summary>Stand-in of the Google Play licence server: it always refuses.</summary>
    static class LicenceServer
    {
        public static bool Allows(string key) => false;
    }
}
