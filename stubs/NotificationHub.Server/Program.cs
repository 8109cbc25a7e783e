// Stand-in for the notification server's SignalR Core side (not part of this repository), as
// AmRealtimeApiCore reaches it. Start: dotnet NotificationHub.Server.dll --urls http://127.0.0.1:<port>
// --token <bearer token> [--pathbase /amrealtimeapicore]. The hub at /hubs/notifications takes only
// that bearer token (Authorization header, or access_token in the query as WebSocket clients send it).
// POST /notify hands its body (a notification's JSON) to every client as "broadcast-receive";
// GET /invocations lists the hub methods the clients invoked, with their arguments, in order.
using System.Collections.Concurrent;
using Microsoft.AspNetCore.SignalR;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSignalR();
builder.Services.AddSingleton<ConcurrentQueue<Invocation>>();
var app = builder.Build();
var token = app.Configuration["token"];
var pathBase = app.Configuration["pathbase"];
if (!string.IsNullOrEmpty(pathBase)) app.UsePathBase(pathBase);

app.Use(async (context, next) =>
{
    if (context.Request.Path.StartsWithSegments("/hubs/notifications")
        && context.Request.Headers.Authorization.ToString() != "Bearer " + token
        && context.Request.Query["access_token"].ToString() != token)
    {
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        return;
    }
    await next();
});
app.MapHub<NotificationHub>("/hubs/notifications");
app.MapPost("/notify", async (HttpRequest request, IHubContext<NotificationHub> hub) =>
{
    var json = await new StreamReader(request.Body).ReadToEndAsync();
    await hub.Clients.All.SendAsync("broadcast-receive", json);
    return Results.Ok();
});
app.MapGet("/invocations", (ConcurrentQueue<Invocation> invocations) => invocations.ToArray());
app.Run();

public record Invocation(string Method, object[] Arguments);

/// <summary>
/// The hub methods the desktop app invokes; each is only recorded.
/// </summary>
public class NotificationHub(ConcurrentQueue<Invocation> invocations) : Hub
{
    public void ExecuteAction(string notificationId, string host, string personId, int action) =>
        invocations.Enqueue(new Invocation(nameof(ExecuteAction), [notificationId, host, personId, action]));

    public void MarkAllUnreadAsShown(string host, string personId) =>
        invocations.Enqueue(new Invocation(nameof(MarkAllUnreadAsShown), [host, personId]));

    public void OpenChatSessionForRecipient(string recipient) =>
        invocations.Enqueue(new Invocation(nameof(OpenChatSessionForRecipient), [recipient]));

    public void CloseChatSessionForRecipient(string recipient) =>
        invocations.Enqueue(new Invocation(nameof(CloseChatSessionForRecipient), [recipient]));
}
