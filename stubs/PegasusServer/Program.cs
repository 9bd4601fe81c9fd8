// Stands in for the timesheet server: the JSON endpoint /Pegasus/pegasus.php that the app logs in
// and syncs with. Its users and jobs come from data.json. It keeps the sessions it has given out and
// the entries in memory, and, when a third argument names a file, in that file too: written after
// each login and sync, read again when it starts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using BradaVio.MobileClasses;
using DorsaRen;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

var data = JsonConvert.DeserializeObject<Data>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
var stateFile = args.Length > 2 ? args[2] : null;
var state = stateFile != null && File.Exists(stateFile) ? JsonConvert.DeserializeObject<State>(File.ReadAllText(stateFile)) : new State();
var sessions = state.sessions;
var entries = state.entries;
var certificate = X509Certificate2.CreateFromPemFile(args[0], args[1]);

var builder = WebApplication.CreateBuilder();
builder.WebHost.ConfigureKestrel(kestrel =>
{
    kestrel.ListenLocalhost(80);
    kestrel.ListenLocalhost(443, listen => listen.UseHttps(certificate));
});
var app = builder.Build();
app.MapMethods("/Pegasus/pegasus.php", new[] { "HEAD" }, () => Results.Ok());
app.MapPost("/Pegasus/pegasus.php", async (HttpRequest request) =>
{
    var call = JsonConvert.DeserializeObject<CompositeOut>(await new StreamReader(request.Body).ReadToEndAsync());
    var payload = (JObject)call.payload;
    object answer;
    lock (sessions)
        answer = call.f switch
        {
            "login" => Login(payload.ToObject<User>()),
            "syncwithapp" => Sync(payload.ToObject<SyncPayload>()),
            _ => new CompositeIn { ErrorCode = 2, ErrorMessage = "Unknown call " + call.f }
        };
    return Results.Text(JsonConvert.SerializeObject(answer), "application/json");
});
app.Run();

User Login(User asked)
{
    var user = data.users.FirstOrDefault(u => string.Equals(u.UserName, asked.UserName, StringComparison.OrdinalIgnoreCase) && u.Password == asked.Password);
    if (user == null)
        return new User { Id = "-1" };
    var st = Guid.NewGuid().ToString("N");
    sessions[st] = user.Id;
    Keep();
    return new User { Id = user.Id, Name = user.Name, st = st };
}

CompositeIn Sync(SyncPayload sync)
{
    if (sync.st == null || !sessions.TryGetValue(sync.st, out var userId))
        return new CompositeIn { ErrorCode = 1, ErrorMessage = "Unknown session, please log in again" };
    if (!entries.TryGetValue(userId, out var mine))
        entries[userId] = mine = new List<Entry>();
    foreach (var log in sync.entrylogs ?? new List<EntryLog>())
    {
        // 1 adds the entry, 2 replaces the entry with its ID, 3 removes it.
        mine.RemoveAll(e => e.ID == log.ID);
        if (log.UpdateStatus != 3)
            mine.Add(log);
    }
    Keep();
    return new CompositeIn
    {
        ErrorCode = 0,
        jobs = data.jobs.Count > 0 ? data.jobs : new List<Job> { new Job { Id = "-1" } },
        notifications = new List<Notification>(),
        Entries = mine.Count > 0 ? mine : new List<Entry> { new Entry { ID = "-1" } }
    };
}

void Keep()
{
    if (stateFile != null)
        File.WriteAllText(stateFile, JsonConvert.SerializeObject(state));
}

class State
{
    public Dictionary<string, string> sessions { get; set; } = new Dictionary<string, string>();
    public Dictionary<string, List<Entry>> entries { get; set; } = new Dictionary<string, List<Entry>>();
}

class Data
{
    public List<User> users { get; set; }
    public List<Job> jobs { get; set; }
}
