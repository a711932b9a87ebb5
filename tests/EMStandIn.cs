using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading;
using Velneto.RISr2.Lib.util;

namespace CentralManagement.Client.Tests
{
    /// <summary>
    /// The EM stand-in, started once in this process on a state file in a new folder that also holds the log folders.
    /// </summary>
    public static class EMStandIn
    {
        public const string Url = "http://localhost:5091/";
        public static readonly string Machine = EnvironmentHelper.GetFullComputerName();
        public static readonly string Folder = Directory.CreateTempSubdirectory().FullName;
        public static readonly string StateFile = Path.Combine(Folder, "em.json");
        public static readonly HttpClient Client = new HttpClient { BaseAddress = new Uri(Url) };
        private static readonly StringWriter printed = new StringWriter();

        static EMStandIn()
        {
            // LogDirectory reads this variable on each use, so it must be set before any test
            // touches logs. The Logs folder is created here; the SpeechMagic folder is left for
            // UpdateSMLogs to create.
            Environment.SetEnvironmentVariable("CMLogDirectory", Directory.CreateDirectory(Path.Combine(Folder, "Logs")).FullName);
            Environment.SetEnvironmentVariable("SpeechMagicLogDirectory", Path.Combine(Folder, "SpeechMagicLogs"));
            Write(State());
            Console.SetOut(printed);
            object[] arguments = { new[] { StateFile, "--urls", "http://*:5091" } };
            new Thread(() => Assembly.Load("EMServer").EntryPoint.Invoke(null, arguments)) { IsBackground = true }.Start();
            // Any completed response ends the wait, whatever its status; a refused connection
            // faults the task, so the loop sleeps 100 ms and tries again.
            while (!Client.GetAsync("api/DBTime").ContinueWith(t => t.IsCompletedSuccessfully).Result)
            {
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// What the stand-in has printed so far.
        /// </summary>
        public static string Printed
        {
            // Console.SetOut wrapped printed in a synchronised writer that locks on itself, so
            // locking it keeps reads and writes from overlapping.
            get { lock (Console.Out) { return printed.ToString(); } }
        }

        public static JsonNode State() => JsonNode.Parse($$"""
            {
              "UseSSL": true,
              "Configurations": { "CMComponentLogsDirectoryCleanUp": "2" },
              "CmObjects": { "SpeechMagicClients": "other,{{Machine}}", "CurrentEpisode": "E1" },
              "Loggers": { "RISClient": [ { "Name": "ErrorLogger", "Level": "Error" }, { "Name": "DebugLogger", "Level": "Debug" } ] },
              "UploadComponents": [ { "MachineName": "{{Machine}}", "ComponentRole": "RISClient", "DestinationServerIP": "localhost:5091",
                "DestinationServerEnv": "EM", "FolderPath": "logs", "SmLogs": true, "UploadedEpisode": null } ]
            }
            """);

        public static void Write(JsonNode state) => File.WriteAllText(StateFile, state.ToJsonString());
    }
}
