// Replacement of the NCMB mobile backend's datastore (a server that can't be had here): each saved object is
// kept as JSON text, per class, in memory for the run, and read back from that JSON.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace NCMB
{
    public delegate void NCMBCallback(NCMBException error);

    public class NCMBException : Exception
    {
        public NCMBException(string message) : base(message) { }
        public string ErrorMessage => Message;
    }

    public class NCMBObject
    {
        static readonly Dictionary<string, Dictionary<string, string>> store = new Dictionary<string, Dictionary<string, string>>();
        readonly string className;
        Dictionary<string, object> fields = new Dictionary<string, object>();

        public NCMBObject(string className) => this.className = className;

        public string ObjectId { get; set; }

        public object this[string key]
        {
            get => fields[key];
            set => fields[key] = value;
        }

        public bool ContainsKey(string key) => fields.ContainsKey(key);

        /// <summary>
        /// Unlike the NCMB SDK, which calls back after a server round trip, this stub calls back at
        /// once, on the caller's thread, before SaveAsync or FetchAsync returns.
        /// </summary>
        public void SaveAsync(NCMBCallback callback)
        {
            if (!store.TryGetValue(className, out var objects)) store[className] = objects = new Dictionary<string, string>();
            ObjectId ??= Guid.NewGuid().ToString("N").Substring(0, 16);
            objects[ObjectId] = JsonSerializer.Serialize(fields);
            callback(null);
        }

        public void FetchAsync(NCMBCallback callback)
        {
            if (ObjectId == null || !store.TryGetValue(className, out var objects) || !objects.TryGetValue(ObjectId, out var json))
            {
                callback(new NCMBException("No data available: " + className + " has no object " + ObjectId + "."));
                return;
            }
            fields = new Dictionary<string, object>();
            foreach (var p in JsonDocument.Parse(json).RootElement.EnumerateObject())
                fields[p.Name] = p.Value.ValueKind switch
                {
                    JsonValueKind.Number => p.Value.TryGetInt64(out var whole) ? whole : p.Value.GetDouble(),
                    JsonValueKind.String => p.Value.GetString(),
                    JsonValueKind.True or JsonValueKind.False => p.Value.GetBoolean(),
                    _ => p.Value.GetRawText(),
                };
            callback(null);
        }
    }
}
