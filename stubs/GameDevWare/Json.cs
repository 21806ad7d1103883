// Stand-in for GameDevWare.Serialization's Json class: (de)serializes public fields and properties, handed on to
// Newtonsoft.Json.
using System;
using System.IO;
using Newtonsoft.Json;

namespace GameDevWare.Serialization
{
    public static class Json
    {
        public static T Deserialize<T>(string jsonString)
        {
            return JsonConvert.DeserializeObject<T>(jsonString);
        }

        public static object Deserialize(Type objectType, string jsonString)
        {
            return JsonConvert.DeserializeObject(jsonString, objectType);
        }

        public static T Deserialize<T>(Stream jsonStream)
        {
            using (StreamReader reader = new StreamReader(jsonStream))
                return Deserialize<T>(reader.ReadToEnd());
        }

        public static string SerializeToString<T>(T objectToSerialize)
        {
            return JsonConvert.SerializeObject(objectToSerialize);
        }

        public static void Serialize<T>(T objectToSerialize, Stream jsonOutput)
        {
            StreamWriter writer = new StreamWriter(jsonOutput);
            writer.Write(SerializeToString(objectToSerialize));
            writer.Flush();
        }
    }
}
