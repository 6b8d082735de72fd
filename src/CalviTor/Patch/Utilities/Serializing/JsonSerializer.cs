/*
 * Implements ISerializer by delegating to JsonUtility, limited to IJsonSerializable types.
 * Deserialize creates a new instance and parses the data into it. DeserializeOn instead fills an
 * object that the caller supplies and returns that same object.
 */
using CalviTor.Patch.Core.Serializing;
using System;

namespace CalviTor.Patch.Utilities.Serializing
{
    public class JsonSerializer : ISerializer
    {
        public JsonSerializer()
        {
        }

        public string Serialize<TObject>(TObject obj) where TObject : IJsonSerializable
        {
            return JsonUtility.ToJson<TObject>(obj);
        }

        public TObject Deserialize<TObject>(string data) where TObject : IJsonSerializable
        {
            // Activator.CreateInstance<TObject> needs a parameterless constructor; a type without
            // one throws here before any parsing happens.
            TObject obj = Activator.CreateInstance<TObject>();
            JsonUtility.Parse<TObject>(obj, data);
            return obj;
        }

        public TObject DeserializeOn<TObject>(TObject obj, string data) where TObject : IJsonSerializable
        {
            JsonUtility.Parse<TObject>(obj, data);
            return obj;
        }
    }
}
