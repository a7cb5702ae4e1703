using System.Net.Http.Json;

namespace EvvivioRpa.MasterConnection.MasterConnectors
{
    /// <summary>
    /// The link to an orchestration ("master") server: its HTTP API at the connection's address,
    /// signed in with the connection's login.
    /// </summary>
    public class MasterConnector
    {
        public MasterConnector(Uri address, string login, string password)
        {
            MasterApi = new MasterApi(new HttpClient { BaseAddress = address }, login, password);
        }

        /// <summary>The API version the master reports, once connected; null before.</summary>
        public Version? MasterVersion { get; private set; }

        public MasterApi MasterApi { get; }

        /// <summary>Signs in and reads the master's API version.</summary>
        public async Task ConnectAsync(CancellationToken cancellationToken = default)
        {
            MasterVersion = await MasterApi.SignInAsync(cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>The calls of the master's HTTP API.</summary>
    public class MasterApi(HttpClient client, string login, string password)
    {
        private sealed record SignInReply(string Token, string Version);

        /// <summary>Signs in; the reply's token goes with every later call. Gives the master's API version.</summary>
        public async Task<Version> SignInAsync(CancellationToken cancellationToken = default)
        {
            using var response = await client.PostAsJsonAsync("api/signin", new { login, password }, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            var reply = await response.Content.ReadFromJsonAsync<SignInReply>(cancellationToken).ConfigureAwait(false)
                        ?? throw new InvalidOperationException("The master gave no sign-in reply.");
            client.DefaultRequestHeaders.Authorization = new("Bearer", reply.Token);
            return Version.Parse(reply.Version);
        }

        /// <summary>The remote tasks the signed-in user may run.</summary>
        public async Task<BR.Master.Tasks.GetTaskListResponse[]> GetTaskList()
        {
            return await client.GetFromJsonAsync<BR.Master.Tasks.GetTaskListResponse[]>("api/tasks").ConfigureAwait(false) ?? [];
        }
    }
}

namespace EvvivioRpa.MasterConnection.QueueHost
{
    /// <summary>The master's queue of task runs, as the Runner follows it.</summary>
    public interface IQueueHubConnection
    {
    }
}

namespace BR.Master.Tasks
{
    /// <summary>A remote task of the master.</summary>
    public class GetTaskListResponse
    {
        public long Id { get; set; }

        public string Name { get; set; } = "";
    }
}

namespace BR.Master
{
    /// <summary>The master connection that activities inside a robot reach through their host.</summary>
    public interface IMasterConnection
    {
    }
}

namespace MasterApiVersions
{
    /// <summary>The master API versions from which features are there.</summary>
    public static class ApiVersions
    {
        /// <summary>Remote task runs ("task impacts").</summary>
        public static readonly Version RemoteTask = new(2, 0);
    }
}

namespace RuntimeMasterApiVersions
{
    public static class RuntimeMasterApiVersionsSettingsConstants
    {
        /// <summary>The setting that names the master runtime version a project must fit.</summary>
        public const string MasterRuntimeVersionKey = "MasterRuntimeVersion";
    }
}
