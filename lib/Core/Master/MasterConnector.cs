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
            // The API's paths are relative to the address, so it must end with '/' to keep its own path.
            var baseAddress = address.AbsoluteUri.EndsWith('/') ? address : new Uri(address.AbsoluteUri + "/");
            MasterApi = new MasterApi(new HttpClient { BaseAddress = baseAddress }, login, password);
        }

        /// <summary>The API version the master reports, once connected; null before.</summary>
        public Version? MasterVersion { get; private set; }

        public MasterApi MasterApi { get; }

        /// <summary>Signs in and reads the master's API version.</summary>
        public async Task ConnectAsync(CancellationToken cancellationToken = default)
        {
            MasterVersion = await MasterApi.SignInAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>Leaves the master: the version is forgotten and later calls go unsigned.</summary>
        public void Disconnect()
        {
            MasterVersion = null;
            MasterApi.SignOut();
        }
    }

    /// <summary>
    /// The calls of the master's HTTP API. JSON goes with the web defaults (camelCase names, read
    /// without regard to case); a refusal of the master comes as <see cref="HttpRequestException"/>
    /// with its status code.
    /// </summary>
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

        /// <summary>Forgets the sign-in's token.</summary>
        public void SignOut() => client.DefaultRequestHeaders.Authorization = null;

        /// <summary>Asks the master to run the remote task; gives the task with its new status.</summary>
        public Task<BR.Master.Tasks.GetTaskListResponse> StartTaskAsync(long taskId) => PostTaskAsync($"api/tasks/{taskId}/start");

        /// <summary>Asks the master to cancel the remote task's run; gives the task with its new status.</summary>
        public Task<BR.Master.Tasks.GetTaskListResponse> CancelTaskAsync(long taskId) => PostTaskAsync($"api/tasks/{taskId}/cancel");

        /// <summary>The projects the signed-in user may see.</summary>
        public async Task<BR.Master.Projects.MasterProject[]> GetProjectsAsync(CancellationToken cancellationToken = default)
            => await client.GetFromJsonAsync<BR.Master.Projects.MasterProject[]>("api/projects", cancellationToken).ConfigureAwait(false) ?? [];

        /// <summary>Writes the archive of a project's version (null for the current one) to <paramref name="destination"/>.</summary>
        public async Task DownloadVersionAsync(long projectId, string? version, Stream destination, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(destination);
            var which = string.IsNullOrWhiteSpace(version) ? "current" : Uri.EscapeDataString(version);
            using var response = await client.GetAsync($"api/projects/{projectId}/versions/{which}/archive", HttpCompletionOption.ResponseHeadersRead, cancellationToken)
                .ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            await response.Content.CopyToAsync(destination, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Takes a licence from the master's pool: its text; "" when none is free (204); null when
        /// the master refuses (403).
        /// </summary>
        public async Task<string?> TakeLicenseAsync()
        {
            using var response = await client.PostAsync("api/licenses", null).ConfigureAwait(false);
            if (response.StatusCode == System.Net.HttpStatusCode.Forbidden)
            {
                return null;
            }

            response.EnsureSuccessStatusCode();
            return response.StatusCode == System.Net.HttpStatusCode.NoContent
                ? ""
                : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        }

        /// <summary>Gives a licence taken with <see cref="TakeLicenseAsync"/> back to the pool.</summary>
        public async Task ReleaseLicenseAsync()
        {
            using var response = await client.PostAsync("api/licenses/release", null).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
        }

        private async Task<BR.Master.Tasks.GetTaskListResponse> PostTaskAsync(string path)
        {
            using var response = await client.PostAsync(path, null).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<BR.Master.Tasks.GetTaskListResponse>().ConfigureAwait(false)
                   ?? throw new InvalidOperationException("The master gave no task.");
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

        /// <summary>The state of the task's last run: Available, Waiting, Working or Finished.</summary>
        public string Status { get; set; } = "";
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
