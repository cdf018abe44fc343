// Replacement of Fungus (the flowchart engine): only what the scripts call. The host sets a flowchart's
// string variables and gives each MessageReceived the block it runs.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Fungus
{
    public class Flowchart : MonoBehaviour
    {
        readonly Dictionary<string, string> variables = new Dictionary<string, string>();

        public void SetStringVariable(string key, string value) => variables[key] = value;

        /// <summary>Replaces each {$Name} with that variable's value.</summary>
        public string SubstituteVariables(string input) =>
            Regex.Replace(input, @"\{\$(\w+)\}", m => variables.TryGetValue(m.Groups[1].Value, out var v) ? v : m.Value);
    }

    /// <summary>The event handler that starts its block when the message it waits for is sent.</summary>
    public class MessageReceived : MonoBehaviour
    {
        public string message;
        public Action block;

        public void OnSendFungusMessage(string message)
        {
            if (message == this.message) block?.Invoke();
        }
    }

    public class SetSaveProfile
    {
        public static string saveProfile = "";
    }
}
