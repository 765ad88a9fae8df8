// Stand-in for Google.Apis.Calendar.v3 / Google.Apis.Admin.Directory.directory_v1 (shared part): the data file that seeds the in-memory Google store, copies and errors.
using System;
using System.Configuration;
using System.IO;
using System.Net;
using Google.Apis.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Google.Apis.StandIn
{
    internal static class GoogleData
    {
        internal const string SettingName = "GoogleApis.DataFile", VariableName = "GOOGLEAPIS_DATA_FILE";

        internal static readonly JsonSerializerSettings Json = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            DateParseHandling = DateParseHandling.None,
            NullValueHandling = NullValueHandling.Ignore
        };

        // The seed file named by the app setting or the environment variable; an empty store without either.
        internal static T Load<T>() where T : new()
        {
            var path = ConfigurationManager.AppSettings[SettingName];
            if (string.IsNullOrWhiteSpace(path)) path = Environment.GetEnvironmentVariable(VariableName);
            if (string.IsNullOrWhiteSpace(path)) return new T();
            path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(path), Json) ?? new T();
        }

        internal static T Copy<T>(T value) where T : class =>
            value == null ? null : JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value, Json), Json);

        internal static GoogleApiException Error(string service, HttpStatusCode status, string message) =>
            new GoogleApiException(service, $"Google.Apis.Requests.RequestError\r\n{message} [{(int)status}]") { HttpStatusCode = status };

        internal static void Authorize(BaseClientService service)
        {
            // Any non-null initializer passes, and no credential is checked or sent. With the real
            // service, the server decides.
            if (service.HttpClientInitializer == null) throw Error(service.Name, HttpStatusCode.Unauthorized, "Login Required.");
        }
    }
}
