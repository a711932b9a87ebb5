/*
 * Wraps EM's web API as typed async calls over one HttpClient. Configure must run first: it gives
 * the base URL a trailing slash and replaces the static Instance that callers use for every
 * request. Each call passes through SendAsync, which adds the Authorization header from
 * AuthServerProxy's current token and writes any body as JSON with enums as names. GetAsync maps
 * 404 to default and throws on other failures. The Report methods return success as a bool, while
 * UpdateUploadComponent throws on failure.
 */
using AuthServer.Proxy;
using CentralManagement.Common.Enums;
using CentralManagement.Models;
using CentralManagement.Models.LoggerConfiguration;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace CentralManagement.Proxy
{
    /// <summary>
    /// EM's web API: JSON over HTTP, each request carrying the sign-in token.
    /// </summary>
    public class CentralManagementHttpClientProxy
    {
        /// <summary>
        /// Enums travel as names both ways, so ComponentRole RISClient is sent as "RISClient", not
        /// 0.
        /// </summary>
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() } };

        private readonly HttpClient client;

        private CentralManagementHttpClientProxy(string baseUrl)
        {
            client = new HttpClient { BaseAddress = new Uri(baseUrl) };
        }

        public static string BaseURL { get; private set; }

        public static CentralManagementHttpClientProxy Instance { get; private set; }

        /// <summary>
        /// Points the proxy at the EM found at url.
        /// </summary>
        public static void Configure(string url)
        {
            BaseURL = url.EndsWith("/") ? url : url + "/";
            Instance = new CentralManagementHttpClientProxy(BaseURL);
        }

        public Task<DateTimeOffset> GetDBTimeAndZone() => GetAsync<DateTimeOffset>("api/DBTime");

        public Task<bool> isSSLInUse() => GetAsync<bool>("api/SSL");

        public Task<bool> ReportClientState(RisClientState state) => ReportAsync("api/ClientState", state);

        public Task<bool> ReportServerState(RisServerState state) => ReportAsync("api/ServerState", state);

        public Task<bool> ReportRisPacsIntegrationState(RisPacsIntegrationState state) => ReportAsync("api/RisPacsIntegrationState", state);

        /// <summary>
        /// Role and format go in as enum names; only the machine name is escaped.
        /// </summary>
        public Task<List<LoggerDTO>> GetLoggerConfiguration(ComponentRolesEnum componentRole, string machineName, LogAppenderFormatsEnum format) =>
            GetAsync<List<LoggerDTO>>("api/Loggers?role=" + componentRole + "&machine=" + Uri.EscapeDataString(machineName) + "&format=" + format);

        public Task<string> GetConfiguration(string key) => GetAsync<string>("api/Configuration/" + Uri.EscapeDataString(key));

        public Task<CmObjects> GetCmObjectByKey(string key) => GetAsync<CmObjects>("api/CmObjects/" + Uri.EscapeDataString(key));

        public Task<UploadComponent> GetUploadComponent(string machineName, string componentRole) =>
            GetAsync<UploadComponent>("api/UploadComponent/" + Uri.EscapeDataString(machineName) + "/" + Uri.EscapeDataString(componentRole));

        public async Task UpdateUploadComponent(UploadComponent uploadComponent)
        {
            (await SendAsync(HttpMethod.Put, "api/UploadComponent", uploadComponent)).EnsureSuccessStatusCode();
        }

        private async Task<bool> ReportAsync(string uri, object state)
        {
            return (await SendAsync(HttpMethod.Post, uri, state)).IsSuccessStatusCode;
        }

        /// <summary>
        /// Reads EM's answer; default where EM holds no such item.
        /// </summary>
        private async Task<T> GetAsync<T>(string uri)
        {
            HttpResponseMessage response = await SendAsync(HttpMethod.Get, uri, null);
            // A 404 gives null for classes and lists, false for bool, and DateTimeOffset.MinValue
            // for the time.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return default;
            }
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<T>(options);
        }

        private Task<HttpResponseMessage> SendAsync(HttpMethod method, string uri, object body)
        {
            HttpRequestMessage request = new HttpRequestMessage(method, uri);
            // The token is read on each request, so a refreshed token is used from the next call
            // on.
            request.Headers.Add("Authorization", AuthServerProxy.Instance.Token.TokenType + " " + AuthServerProxy.Instance.Token._AccessToken);
            if (body != null)
            {
                // Passing the runtime type writes all of the record's properties even though the
                // parameter is typed object.
                request.Content = JsonContent.Create(body, body.GetType(), options: options);
            }
            return client.SendAsync(request);
        }
    }
}
