// Plain stand-in of the native dialog plugin (a device plugin, not rebuilt): it prints the dialog and answers
// with its decide button.
using System;
using UnityEngine;

public class DialogManager
{
    public static DialogManager Instance { get; } = new DialogManager();
    string decide = "OK";

    public void SetLabel(string decide, string cancel, string close) => this.decide = decide;

    public void ShowSubmitDialog(string message, Action<bool> callback)
    {
        Debug.Log("[Dialog] " + message + " [" + decide + "]");
        callback(true);
    }
}
