using System.ComponentModel;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using BR.Master;
using BR.Master.Packages;
using BR.Master.Projects;
using EvvivioRpa.MasterConnection.MasterConnectors;

namespace Studio.MasterServer;

/// <summary>
/// The Studio user's connection to an orchestration ("master") server: signed in with the user's
/// login through <see cref="MasterApi"/>, and the master's projects over the same signed-in
/// client. The projects are the master's HTTP API under <c>api/projects</c>:
/// <list type="bullet">
/// <item><c>GET api/projects</c>: the projects, a JSON array of <see cref="MasterProject"/>;</item>
/// <item><c>POST api/projects</c> with <c>{"name", "description"}</c>: the new project;</item>
/// <item><c>POST api/projects/{id}/versions</c>, a form with <c>version</c>, <c>makeCurrent</c>
/// and the file <c>archive</c>: a new version;</item>
/// <item><c>GET api/projects/{id}/versions/{version or "current"}/archive</c>: a version's archive.</item>
/// <item><c>GET api/packages</c> and <c>GET api/packages/{id}/{version}</c>: the package storage and a package's <c>.nupkg</c>.</item>
/// </list>
/// JSON goes with the web defaults (camelCase names, read without regard to case), as the sign-in does.
/// </summary>
public sealed class UserConnection : IMasterConnection, IMasterProjects, IMasterPackages, INotifyPropertyChanged, IDisposable
{
    private readonly object _lock = new();
    private HttpClient? _client;
    private MasterApi? _api;
    private int _attempt;
    private MasterConnectionStatus _status;
    private Uri? _address;
    private string? _login;
    private Version? _masterVersion;

    public event PropertyChangedEventHandler? PropertyChanged;

    public MasterConnectionStatus Status => _status;

    public bool IsConnected => _status == MasterConnectionStatus.Connected;

    /// <summary>The master's address: the one connected to, or being connected to; null when disconnected.</summary>
    public Uri? Address => _address;

    /// <summary>The login signed in with; null when disconnected.</summary>
    public string? Login => _login;

    /// <summary>The master's API version, once connected.</summary>
    public Version? MasterVersion => _masterVersion;

    /// <summary>
    /// Signs in at the master, in place of any connection there was. While it runs the status is
    /// <see cref="MasterConnectionStatus.Connecting"/>; when it fails, the status is
    /// <see cref="MasterConnectionStatus.Disconnected"/> and the error is thrown. A connection
    /// started later wins over this one.
    /// </summary>
    public async Task ConnectAsync(Uri address, string login, string password, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(address);
        if (!address.IsAbsoluteUri)
        {
            throw new ArgumentException("The master's address must be absolute.", nameof(address));
        }

        // The API's paths are relative to the address, so it must end with '/' to keep its own path.
        var baseAddress = address.AbsoluteUri.EndsWith('/') ? address : new Uri(address.AbsoluteUri + "/");
        var client = new HttpClient { BaseAddress = baseAddress };
        int attempt;
        lock (_lock)
        {
            attempt = ++_attempt;
            _client?.Dispose();
            _client = null;
            _api = null;
        }

        Set(MasterConnectionStatus.Connecting, baseAddress, login, null);
        try
        {
            // The sign-in puts the token into the client's headers, for the calls after it.
            var api = new MasterApi(client, login, password);
            var version = await api.SignInAsync(cancellationToken).ConfigureAwait(false);
            lock (_lock)
            {
                if (attempt != _attempt)
                {
                    client.Dispose();
                    return;
                }

                _client = client;
                _api = api;
            }

            Set(MasterConnectionStatus.Connected, baseAddress, login, version);
        }
        catch
        {
            client.Dispose();
            lock (_lock)
            {
                if (attempt != _attempt)
                {
                    throw;
                }
            }

            Set(MasterConnectionStatus.Disconnected, null, null, null);
            throw;
        }
    }

    /// <summary>
    /// The setting that names the master: its address with the login and password as its user
    /// part, such as <c>http://admin:admin@127.0.0.1:5080</c>.
    /// </summary>
    public const string AddressVariable = "EVVIVIO_MASTER_URL";

    /// <summary>
    /// Signs in at the master that <see cref="AddressVariable"/> names, unless connected already.
    /// Answers whether the Studio is connected; false when the setting names no master.
    /// </summary>
    public async Task<bool> ConnectFromSettingAsync(CancellationToken cancellationToken = default)
    {
        if (IsConnected)
        {
            return true;
        }

        if (!Uri.TryCreate(Environment.GetEnvironmentVariable(AddressVariable), UriKind.Absolute, out var setting))
        {
            return false;
        }

        var user = setting.UserInfo.Split(':', 2);
        var address = new UriBuilder(setting) { UserName = "", Password = "" }.Uri;
        await ConnectAsync(address, Uri.UnescapeDataString(user[0]), user.Length > 1 ? Uri.UnescapeDataString(user[1]) : "", cancellationToken)
            .ConfigureAwait(false);
        return true;
    }

    /// <summary>Ends the connection, and any sign-in under way.</summary>
    public void Disconnect()
    {
        lock (_lock)
        {
            _attempt++;
            _client?.Dispose();
            _client = null;
            _api = null;
        }

        Set(MasterConnectionStatus.Disconnected, null, null, null);
    }

    public async Task<IReadOnlyList<MasterProject>> GetProjectsAsync(CancellationToken cancellationToken = default)
        => await Api().GetProjectsAsync(cancellationToken).ConfigureAwait(false);

    public async Task<MasterProject> CreateProjectAsync(string name, string description, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        using var response = await Client().PostAsJsonAsync("api/projects", new { name, description }, cancellationToken).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<MasterProject>(cancellationToken).ConfigureAwait(false)
               ?? throw new InvalidOperationException("The master gave no project.");
    }

    public async Task UploadVersionAsync(long projectId, string version, Stream archive, bool makeCurrent, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(version);
        ArgumentNullException.ThrowIfNull(archive);
        using var file = new StreamContent(archive);
        file.Headers.ContentType = new MediaTypeHeaderValue("application/zip");
        using var form = new MultipartFormDataContent
        {
            { new StringContent(version), "version" },
            { new StringContent(makeCurrent ? "true" : "false"), "makeCurrent" },
            { file, "archive", "project.zip" }
        };
        using var response = await Client().PostAsync($"api/projects/{projectId}/versions", form, cancellationToken).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
    }

    public Task DownloadVersionAsync(long projectId, string? version, Stream destination, CancellationToken cancellationToken = default)
        => Api().DownloadVersionAsync(projectId, version, destination, cancellationToken);

    public async Task<IReadOnlyList<MasterPackage>> GetPackagesAsync(CancellationToken cancellationToken = default)
        => await Client().GetFromJsonAsync<MasterPackage[]>("api/packages", cancellationToken).ConfigureAwait(false) ?? [];

    public async Task DownloadPackageAsync(string id, string version, Stream destination, CancellationToken cancellationToken = default)
    {
        using var response = await Client().GetAsync($"api/packages/{Uri.EscapeDataString(id)}/{Uri.EscapeDataString(version)}",
            HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        await response.Content.CopyToAsync(destination, cancellationToken).ConfigureAwait(false);
    }

    public void Dispose() => Disconnect();

    private HttpClient Client()
    {
        lock (_lock)
        {
            return _client ?? throw new InvalidOperationException("The Studio is not connected to the master.");
        }
    }

    private MasterApi Api()
    {
        lock (_lock)
        {
            return _api ?? throw new InvalidOperationException("The Studio is not connected to the master.");
        }
    }

    private void Set(MasterConnectionStatus status, Uri? address, string? login, Version? version)
    {
        _status = status;
        _address = address;
        _login = login;
        _masterVersion = version;
        OnPropertyChanged(nameof(Status));
        OnPropertyChanged(nameof(IsConnected));
        OnPropertyChanged(nameof(Address));
        OnPropertyChanged(nameof(Login));
        OnPropertyChanged(nameof(MasterVersion));
    }

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
