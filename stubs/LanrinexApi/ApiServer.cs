// Stand-in for the app's own web API (not served here): the ASP.NET Core host on 127.0.0.1, its token check and organization pick.
using Newtonsoft.Json.Linq;

namespace LanrinexApi;

public sealed class ApiServer : IDisposable
{
    static readonly string[] OrganizationFree = { "/Token", "/userprofiles", "/organizations", "/subscriptions", "/notification_hub", "/files" };

    readonly WebApplication _app;
    readonly SemaphoreSlim _gate = new(1, 1);

    public Store Store { get; }
    public string BaseAddress { get; }

    ApiServer(string url, Store store)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || uri.Host != "127.0.0.1")
            throw new ArgumentException("The stand-in server binds only to 127.0.0.1.", nameof(url));
        Store = store;
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory, Args = new[] { "--hostBuilder:reloadConfigOnChange=false" } });
        builder.WebHost.UseUrls(url);
        builder.Logging.ClearProviders();
        _app = builder.Build();
        _app.Use(Guard);
        AccountEndpoints.Map(_app);
        NotificationEndpoints.Map(_app);
        ProjectEndpoints.Map(_app);
        BoardEndpoints.Map(_app);
        TimeEndpoints.Map(_app);
        CardDetailEndpoints.Map(_app);
        _ = new LiveEvents(Store, SignalR.Map(_app));
        _app.StartAsync().GetAwaiter().GetResult();
        BaseAddress = _app.Urls.First().TrimEnd('/') + "/";
    }

    public static ApiServer Start(string url = "http://127.0.0.1:0", string seedPath = null) =>
        new(url, Store.Load(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json")));

    public Task StopAsync() => _app.StopAsync();

    public Task WaitForShutdownAsync() => _app.WaitForShutdownAsync();

    public void Dispose() => _app.DisposeAsync().AsTask().GetAwaiter().GetResult();

    /// <summary>
    /// Runs a read of the store under the gate the requests hold, so another thread (a test) never meets a list or an
    /// item halfway through a request's change.
    /// </summary>
    public T Read<T>(Func<Store, T> read)
    {
        _gate.Wait();
        try
        {
            return read(Store);
        }
        finally
        {
            _gate.Release();
        }
    }

    async Task Guard(HttpContext h, RequestDelegate next)
    {
        if (h.Request.Path.StartsWithSegments("/signalR"))
        {
            await next(h);
            return;
        }
        await _gate.WaitAsync();
        try
        {
            var c = new Ctx(Store, h);
            var path = h.Request.Path;
            if (!path.StartsWithSegments("/Token") && !path.StartsWithSegments("/files"))
            {
                var auth = h.Request.Headers.Authorization.ToString();
                if (!auth.StartsWith("bearer ", StringComparison.OrdinalIgnoreCase) || !Store.Tokens.TryGetValue(auth[7..].Trim(), out var userId))
                {
                    await Api.Json(401, new JObject { ["error"] = "invalid_token", ["error_description"] = "A bearer token from POST Token is required." }).ExecuteAsync(h);
                    return;
                }
                c.User = Store.Get("users", userId);
                string guid = h.Request.Headers["OrganizationGuid"];
                var org = Store["organizations"].FirstOrDefault(o => string.Equals((string)o["guid"], guid, StringComparison.OrdinalIgnoreCase));
                c.Member = org == null ? null : Store["members"].FirstOrDefault(m => (int)m["organization_id"] == (int)org["id"] && (int)m["user_id"] == userId);
                if (c.Member == null && !OrganizationFree.Any(p => path.StartsWithSegments(p)))
                {
                    await Api.Error(403, "organization", "The OrganizationGuid header must name an organization of this user.").ExecuteAsync(h);
                    return;
                }
                if (c.Member != null)
                    c.Member["last_activity_date"] = Api.Now;
            }
            if (h.Request.HasFormContentType)
                c.Form = await h.Request.ReadFormAsync();
            else
            {
                try
                {
                    c.Body = Store.Parse(await new StreamReader(h.Request.Body).ReadToEndAsync());
                }
                catch (Exception e) when (e is Newtonsoft.Json.JsonException or InvalidCastException)
                {
                    await Api.Error(400, "body", "The body is not a JSON object.").ExecuteAsync(h);
                    return;
                }
            }
            h.Items[nameof(Ctx)] = c;
            await next(h);
        }
        catch (Exception e) when (!h.Response.HasStarted)
        {
            Console.Error.WriteLine(e);
            await Api.Error(500, "server", e.Message).ExecuteAsync(h);
        }
        finally
        {
            _gate.Release();
        }
    }
}
