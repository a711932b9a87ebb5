using CentralManagement.Common.Enums;
using CentralManagement.CommonLogic;
using System;
using System.IO;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Velneto.RISr2.Lib.LogWriter;
using Xunit;
using static CentralManagement.Client.Tests.EMStandIn;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CentralManagement.Client.Tests
{
    /// <summary>
    /// The jobs of ../shared/jobs.md, through EMClientLogic and the classes it calls, against the EM stand-in.
    /// </summary>
    public class JobTests
    {
        private static string LogFile(string name) => Path.Combine(ComponentLogDirectoryLogic.LogDirectory, name);

        /// <summary>
        /// Reads the whole settings file, such as "LogLevel=Verbose".
        /// </summary>
        private static string SpeechMagicLevel => File.ReadAllText(SpeechMagicLogsLogic.SettingsFile);

        /// <summary>
        /// Returns the same node, so a test can change it and call Use again.
        /// </summary>
        private static async Task<JsonNode> Use(JsonNode state)
        {
            Write(state);
            await EMClientLogic.GetDBTimeAndZone(Url);
            ComponentIdentity.getInstance().MachineName = Machine;
            ComponentIdentity.getInstance().ComponentRole = ComponentRolesEnum.RISClient;
            return state;
        }

        [Fact]
        public async Task RegisterToEM_ReportsTheStateAndConnectsToTheHub()
        {
            Write(State());
            Assert.True(await EMClientLogic.RegisterToEM(Url, ComponentRolesEnum.RISClient, ComponentActionsEnum.Login, "0", "alice", "Radiologist"));
            Assert.Contains("ClientState: {\"MachineName\":\"" + Machine + "\",\"IP\":", Printed);
            Assert.Contains("Connected: " + Machine + " as RISClient", Printed);
        }

        [Theory]
        [InlineData(ComponentRolesEnum.RISClient, "ClientState")]
        [InlineData(ComponentRolesEnum.RisPacsIntegration, "RisPacsIntegrationState")]
        [InlineData(ComponentRolesEnum.IntegrationServer, "ServerState")]
        public async Task ReportComponentState_SendsTheStateOfTheRole(ComponentRolesEnum role, string report)
        {
            await Use(State());
            Assert.True(await EMClientLogic.ReportComponentState(Machine, role, ComponentActionsEnum.Logout, "0", "bob"));
            Assert.Contains(report + ": {\"MachineName\":\"" + Machine + "\"", Printed);
        }

        [Fact]
        public async Task GetDBTimeAndZone_And_UseSSLInRIS_AnswerFromEM_OrLocallyWhenEMIsUnreachable()
        {
            Write(State());
            Assert.InRange(await EMClientLogic.GetDBTimeAndZone(Url), DateTimeOffset.Now.AddSeconds(-5), DateTimeOffset.Now);
            Assert.True(await EMClientLogic.UseSSLInRIS(Url));

            // Nothing listens on port 1, so these show the fallbacks: registration fails, the time
            // is local and SSL is off.
            const string unreachable = "http://localhost:1/";
            Assert.False(await EMClientLogic.RegisterToEM(unreachable, ComponentRolesEnum.RISServer, ComponentActionsEnum.StartUp, "0"));
            Assert.InRange(await EMClientLogic.GetDBTimeAndZone(unreachable), DateTimeOffset.Now.AddSeconds(-5), DateTimeOffset.Now);
            Assert.False(await EMClientLogic.UseSSLInRIS(unreachable));
        }

        [Fact]
        public async Task PushedNotification_RaisesTheEventAndIsActedOn()
        {
            await Use(State());
            // Resetting the level first means that finding Verbose later proves the push was acted
            // on.
            new SpeechMagicLogsLogic().UpdateSMLogs(LogLevelsEnum.Default_Level);
            TaskCompletionSource received = new TaskCompletionSource();
            int times = 0;
            // The handler stays subscribed after this test, and it counts only the Verbose push.
            CMNotifications.CMNotificationRecieved += (notification, data) =>
            {
                if (notification == CMNotificationTypeEnum.UPDATE_SPEECH_MAGIC_CLIENT && data["Level"].ToString() == "Verbose")
                {
                    Interlocked.Increment(ref times);
                    received.TrySetResult();
                }
            };
            // Registering twice must not double delivery: the count must end at exactly one.
            Assert.True(await EMClientLogic.RegisterCMNotifications(Machine, ComponentRolesEnum.RISClient));
            Assert.True(await EMClientLogic.RegisterCMNotifications(Machine, ComponentRolesEnum.RISClient));

            // A level that is not a LogLevelsEnum name goes first; the later Verbose push must
            // still be handled.
            await EMStandIn.Client.PostAsync("push/UPDATE_SPEECH_MAGIC_CLIENT", new StringContent("{\"Level\":\"NoLevel\"}"));
            await EMStandIn.Client.PostAsync("push/UPDATE_SPEECH_MAGIC_CLIENT", new StringContent("{\"Level\":\"Verbose\"}"));
            // WhenAny returns the delay task after 5 s without the event, and the assert then
            // fails.
            Assert.Same(received.Task, await Task.WhenAny(received.Task, Task.Delay(5000)));
            // Gives the settings file 200 ms after the event before it is read.
            await Task.Delay(200);
            Assert.Contains("Verbose", SpeechMagicLevel);
            Assert.Equal(1, times);
        }

        [Fact]
        public async Task UpdateLoggerConfiguration_LogsFollowEMsLevels()
        {
            await Use(State());
            await new LoggerConfiguration().UpdateLoggerConfiguration();

            // The new configuration takes effect after a delay, so a debug line is logged every
            // 100 ms, for at most 5 s, until DebugLogger's file holds one.
            for (int i = 0; i < 50 && !(File.Exists(LogFile("DebugLogger.log")) && File.ReadAllText(LogFile("DebugLogger.log")).Contains("debug line")); i++)
            {
                LogManager.GetCachedLogger("DebugLogger").Debug("debug line");
                Thread.Sleep(100);
            }
            // ErrorLogger sits at Error, so its Info line must be filtered out and its Error line
            // kept.
            LogManager.GetCachedLogger("ErrorLogger").Info("info line");
            LogManager.GetCachedLogger("ErrorLogger").Error("error line");
            Assert.Contains("debug line", File.ReadAllText(LogFile("DebugLogger.log")));
            Assert.DoesNotContain("info line", File.ReadAllText(LogFile("ErrorLogger.log")));
            Assert.Contains("error line", File.ReadAllText(LogFile("ErrorLogger.log")));
        }

        /// <summary>
        /// With 2 days, the three-day-old file goes; with -1, nothing is deleted; the new file
        /// stays in both cases.
        /// </summary>
        [Theory]
        [InlineData("2", false)]
        [InlineData("-1", true)]
        public async Task CleanUpLogDirectory_DeletesFilesOlderThanEMsDays(string days, bool oldKept)
        {
            JsonNode state = State();
            state["Configurations"]["CMComponentLogsDirectoryCleanUp"] = days;
            await Use(state);
            File.WriteAllText(LogFile("old.log"), "old");
            File.SetLastWriteTime(LogFile("old.log"), DateTime.Now.AddDays(-3));
            File.WriteAllText(LogFile("new.log"), "new");

            await new LoggerConfiguration().CleanUpLogDirectory();
            Assert.Equal(oldKept, File.Exists(LogFile("old.log")));
            Assert.True(File.Exists(LogFile("new.log")));
        }

        [Fact]
        public async Task UploadEpisodeLogFiles_UploadsOncePerEpisode()
        {
            JsonNode state = State();
            // E7 differs from the stored null UploadedEpisode, so the first call uploads.
            state["CmObjects"]["CurrentEpisode"] = "E7";
            await Use(state);
            File.WriteAllText(LogFile("episode.log"), "episode");
            string uploaded = Path.Combine(Folder, "Uploads", "logs", "E7", "episode.log");

            await new UploadLogFiles().UploadEpisodeLogFiles(Machine, "RISClient");
            Assert.True(File.Exists(uploaded));
            Assert.Contains("\"UploadedEpisode\": \"E7\"", File.ReadAllText(StateFile));

            // With the uploaded copy gone, a second call for the same episode must not recreate
            // it.
            File.Delete(uploaded);
            await new UploadLogFiles().UploadEpisodeLogFiles(Machine, "RISClient");
            Assert.False(File.Exists(uploaded));
        }

        [Theory]
        [InlineData("CmObjects")]
        [InlineData("UploadComponents")]
        public async Task UploadEpisodeLogFiles_WithoutEpisodeOrSettings_UploadsAndSavesNothing(string missing)
        {
            JsonNode state = State();
            state["CmObjects"]["CurrentEpisode"] = "E9";
            state.AsObject().Remove(missing);
            await Use(state);

            await new UploadLogFiles().UploadEpisodeLogFiles(Machine, "RISClient");
            Assert.Equal(state.ToJsonString(), File.ReadAllText(StateFile));
            Assert.False(Directory.Exists(Path.Combine(Folder, "Uploads", "logs", "E9")));
        }

        [Fact]
        public async Task HandleLogConfiguration_SetsTheSpeechMagicLevelByEMsList_AndTheDailyRunComes()
        {
            JsonNode state = await Use(State());
            // SpeechMagicClients lists this machine, so the level becomes Verbose.
            await EMClientLogic.HandleLogConfiguration(Machine, ComponentRolesEnum.RISClient);
            Assert.Contains("Verbose", SpeechMagicLevel);

            // Dropping this machine from the list must bring the level back to Default_Level.
            state["CmObjects"]["SpeechMagicClients"] = "other";
            await Use(state);
            await EMClientLogic.HandleLogConfiguration(Machine, ComponentRolesEnum.RISClient);
            Assert.Contains("Default_Level", SpeechMagicLevel);

            TaskCompletionSource run = new TaskCompletionSource();
            // One second ahead lets the first run land inside the five-second wait; near midnight
            // the sum passes 24 hours and DateTime.Today.Add rolls it into the next day, still one
            // second ahead.
            new Common.Timer().SetUpTimer(DateTime.Now.TimeOfDay.Add(TimeSpan.FromSeconds(1)), () => { run.TrySetResult(); return Task.CompletedTask; });
            Assert.Same(run.Task, await Task.WhenAny(run.Task, Task.Delay(5000)));
        }
    }
}
