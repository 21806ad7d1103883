// Stand-in for the PlayFab SDK's shared pieces (PlayFabSettings, PlayFabError, PlayFabErrorCode, the request/result
// base classes and PlayFab.Json.JsonWrapper): plain data holders; the JSON wrapper hands on to Newtonsoft.Json.
using System.Collections.Generic;

namespace PlayFab
{
    /// <summary>
    /// Keeps only a title id, six error codes and bare error and result fields, and JsonWrapper
    /// passes every call straight to Newtonsoft's JsonConvert.
    /// </summary>
    public static class PlayFabSettings
    {
        public static string TitleId;
    }

    public enum PlayFabErrorCode
    {
        Success = 0,
        InvalidParams = 1000,
        AccountNotFound = 1001,
        AccountAlreadyLinked = 1011,
        LinkedAccountAlreadyClaimed = 1012,
        UsersAlreadyFriends = 1183,
    }

    public class PlayFabError
    {
        public int HttpCode;
        public string HttpStatus;
        public PlayFabErrorCode Error;
        public string ErrorMessage;
        public Dictionary<string, List<string>> ErrorDetails;
        public object CustomData;
    }
}

namespace PlayFab.SharedModels
{
    public class PlayFabRequestCommon { }

    public class PlayFabResultCommon
    {
        public PlayFabRequestCommon Request;
        public object CustomData;
    }
}

namespace PlayFab.Json
{
    public static class JsonWrapper
    {
        public static string SerializeObject(object obj)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj);
        }

        public static T DeserializeObject<T>(string json)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
        }
    }
}
