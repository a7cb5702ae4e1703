// Stand-in of the orchestration (master) server, which commands other machines and can't be had here;
// it keeps its state in memory. This file is the public API for tests and the HTTP routes.
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace MasterServer
{
    public sealed class MasterStandInOptions
    {
        /// <summary>Who may sign in.</summary>
        public List<(string Login, string Password)> Users { get; } = new();
        /// <summary>Remote task names; their ids are 1, 2, 3... in order.</summary>
        public List<string> Tasks { get; } = new();
        /// <summary>Each folder is zipped into a project (name = folder name, version "1.0", current); ids 1, 2, 3...</summary>
        public List<string> ProjectFolders { get; } = new();
        /// <summary>Folders whose .nupkg files (at any depth) make the package storage.</summary>
        public List<string> PackageFolders { get; } = new();
        /// <summary>The version the sign-in reports.</summary>
        public string ApiVersion { get; set; } = "2.0";
        /// <summary>A run waits this long...</summary>
        public TimeSpan QueueTime { get; set; } = TimeSpan.FromSeconds(2);
        /// <summary>...then works this long, then is finished.</summary>
        public TimeSpan WorkTime { get; set; } = TimeSpan.FromSeconds(30);
    }

    internal record SignInRequest(string? Login, string? Password);

    internal record NewProjectRequest(string? Name, string? Description);

    public sealed class MasterStandIn : IAsyncDisposable
    {
        private readonly WebApplication _app;

        private MasterStandIn(WebApplication app, Uri address)
        {
            _app = app;
            Address = address;
        }

        /// <summary>The real bound address, e.g. http://127.0.0.1:43117/ (ends with '/').</summary>
        public Uri Address { get; }

        /// <summary>Starts the stand-in at the url; port 0 means any free port.</summary>
        public static async Task<MasterStandIn> StartAsync(MasterStandInOptions options, string url = "http://127.0.0.1:0")
        {
            // No args, and the content root is the program's folder (which holds no appsettings):
            // the current directory does not change how the stand-in behaves.
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions
            {
                Args = [],
                ContentRootPath = AppContext.BaseDirectory,
                EnvironmentName = Environments.Production,
            });
            builder.WebHost.UseUrls(url);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            Map(app, new MasterState(options), options.ApiVersion);

            await app.StartAsync();
            var bound = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
            return new MasterStandIn(app, new Uri(bound.TrimEnd('/') + "/"));
        }

        public Task WaitForShutdownAsync() => _app.WaitForShutdownAsync();

        public async ValueTask DisposeAsync()
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
        }

        private static void Map(WebApplication app, MasterState state, string apiVersion)
        {
            // Every route but the sign-in needs "Authorization: Bearer <token>" with a token the sign-in gave.
            app.Use(async (context, next) =>
            {
                var header = context.Request.Headers.Authorization.ToString();
                var signIn = context.Request.Path.Equals("/api/signin", StringComparison.OrdinalIgnoreCase);
                if (!signIn && !(header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
                                 && state.IsValidToken(header["Bearer ".Length..].Trim())))
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    return;
                }
                await next(context);
            });

            app.MapPost("/api/signin", (SignInRequest request) =>
                state.SignIn(request.Login, request.Password) is { } token
                    ? Results.Ok(new { token, version = apiVersion })
                    : Results.Unauthorized());

            app.MapGet("/api/tasks", () => Results.Ok(state.Tasks()));
            app.MapPost("/api/tasks/{id:int}/start", (int id) => TaskResult(state.StartOrCancel(id, start: true)));
            app.MapPost("/api/tasks/{id:int}/cancel", (int id) => TaskResult(state.StartOrCancel(id, start: false)));

            app.MapGet("/api/projects", () => Results.Ok(state.Projects()));
            app.MapPost("/api/projects", (NewProjectRequest request) =>
            {
                if (string.IsNullOrWhiteSpace(request.Name))
                    return Results.BadRequest("A project needs a name.");
                var project = state.AddProject(request.Name, request.Description ?? "");
                return Results.Created($"/api/projects/{project.Id}", project);
            });

            // The form is read by hand, so that no antiforgery is asked for.
            app.MapPost("/api/projects/{id:int}/versions", async (int id, HttpRequest request) =>
            {
                if (!request.HasFormContentType)
                    return Results.BadRequest("Send a multipart form: version, makeCurrent, archive.");
                var form = await request.ReadFormAsync();
                var version = form["version"].ToString();
                var file = form.Files.GetFile("archive");
                if (string.IsNullOrWhiteSpace(version) || file is null)
                    return Results.BadRequest("The form needs a version and an archive file.");
                using var bytes = new MemoryStream();
                await file.CopyToAsync(bytes);
                var makeCurrent = bool.TryParse(form["makeCurrent"].ToString(), out var b) && b;
                return state.AddVersion(id, version, bytes.ToArray(), makeCurrent) is { } project
                    ? Results.Ok(project)
                    : Results.NotFound();
            });

            app.MapGet("/api/projects/{id:int}/versions/{version}/archive", (int id, string version) =>
                state.Archive(id, version) is { } bytes
                    ? Results.File(bytes, "application/zip", $"project-{id}-{version}.zip")
                    : Results.NotFound());

            // The package storage: the packages with their versions, and each version's .nupkg.
            app.MapGet("/api/packages", () => Results.Ok(state.Packages()));
            app.MapGet("/api/packages/{id}/{version}", (string id, string version) =>
                state.Package(id, version) is { } bytes
                    ? Results.File(bytes, "application/octet-stream", $"{id}.{version}.nupkg")
                    : Results.NotFound());

            // The licence pool of this stand-in always refuses: there are no licences to hand out here.
            app.MapPost("/api/licenses", () => Results.StatusCode(StatusCodes.Status403Forbidden));
            app.MapPost("/api/licenses/release", () => Results.NoContent());
        }

        private static IResult TaskResult((Outcome Outcome, TaskDto? Task) result) => result.Outcome switch
        {
            Outcome.Ok => Results.Ok(result.Task),
            Outcome.Conflict => Results.Conflict(result.Task),
            _ => Results.NotFound(),
        };
    }
}
