using System;
using System.Collections.Generic;
using Fungus;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts a new run of the engine stand-in, with empty PlayerPrefs and the network up.</summary>
public abstract class Scene : IDisposable
{
    protected Scene()
    {
        Host.Quit();
        PlayerPrefs.DeleteAll();
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Application.platform = RuntimePlatform.LinuxPlayer;
    }

    public void Dispose() => Host.Quit();

    protected static void Frames(int count, float deltaTime = 0.1f)
    {
        for (var i = 0; i < count; i++) Host.Frame(deltaTime);
    }

    /// <summary>The messages that handlers on the flowchart's object hear, in order.</summary>
    protected static List<string> Hear(Flowchart flowchart, params string[] messages)
    {
        var heard = new List<string>();
        foreach (var message in messages)
        {
            var handler = flowchart.gameObject.AddComponent<MessageReceived>();
            handler.message = message;
            handler.block = () => heard.Add(message);
        }
        return heard;
    }

    /// <summary>What the action writes to the log.</summary>
    protected static string Log(Action action)
    {
        var before = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { action(); }
        finally { Console.SetOut(before); }
        return log.ToString();
    }
}
