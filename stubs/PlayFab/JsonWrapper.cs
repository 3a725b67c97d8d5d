// Stand-in for the PlayFab SDK's PlayFab.Json.JsonWrapper, serialising through Newtonsoft.Json.
using Newtonsoft.Json;

namespace PlayFab.Json
{
    public static class JsonWrapper
    {
        public static string SerializeObject(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static T DeserializeObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
