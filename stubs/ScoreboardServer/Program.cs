// A plain stand-in for the game's score server, kept in memory: every score is lost when the
// program stops. It answers the four routes the client in src/Multiplatform.Scoreboard.cs calls,
// with JSON as the client reads it (ScoreQueryResponse and HighScore field names). The checksums
// the client sends are accepted without being checked.
//
// Run: dotnet run --project stubs/ScoreboardServer -- --urls http://127.0.0.1:5080

const int PageSize = 8; // Scoreboard.PageSize

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

// All scores, kept sorted as HighScore.Compare sorts; every access holds the lock.
var gate = new object();
var entries = new List<Entry>();
var order = Comparer<Entry>.Create(Compare);
long nextSeq = 0;

// Record a score and answer with the page that holds it.
app.MapPost("/api/v1/record", (ScoreSubmit body) =>
{
    if (string.IsNullOrEmpty(body.Id) || body.Name == null || body.Score == null)
        return Results.BadRequest();
    lock (gate)
    {
        var time = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        var entry = new Entry(body.Id, body.Name, body.Score.Value, time, nextSeq++);
        // The sequence number makes every entry unique, so the search always misses and its
        // complement is where the entry goes.
        var index = ~entries.BinarySearch(entry, order);
        entries.Insert(index, entry);
        return Results.Ok(PageOf(index / PageSize, body.Id));
    }
});

// One page of scores, 0-based; a page past the end has no scores.
app.MapGet("/api/v1/scores/{page:int}/{id}", (int page, string id) =>
{
    if (page < 0)
        return Results.BadRequest();
    lock (gate)
    {
        return Results.Ok(PageOf(page, id));
    }
});

// The page that holds the player's best score, or page 0 if the player has none.
app.MapGet("/api/v1/player_scores/{id}", (string id) =>
{
    lock (gate)
    {
        var index = entries.FindIndex(e => e.Id == id);
        return Results.Ok(PageOf(index < 0 ? 0 : index / PageSize, id));
    }
});

// Delete all of the player's scores.
app.MapPost("/api/v1/reset", (ScoreReset body) =>
{
    if (string.IsNullOrEmpty(body.Id))
        return Results.BadRequest();
    lock (gate)
    {
        entries.RemoveAll(e => e.Id == body.Id);
    }
    return Results.Ok(new { });
});

app.Run();

// Builds a page; the rows whose id matches are marked as the player's own. Call inside the lock.
ScoreQueryResponse PageOf(int page, string id)
{
    var start = (int)Math.Min((long)page * PageSize, entries.Count);
    var scores = entries
        .Skip(start)
        .Take(PageSize)
        .Select(e => new HighScore(e.Score, e.Time, e.Name, e.Id == id))
        .ToArray();
    return new ScoreQueryResponse(scores, page);
}

// Higher score first; ties put the newer time first, then the later arrival.
static int Compare(Entry a, Entry b)
{
    if (a.Score != b.Score)
        return b.Score.CompareTo(a.Score);
    if (a.Time != b.Time)
        return b.Time.CompareTo(a.Time);
    return b.Seq.CompareTo(a.Seq);
}

// A stored score; Seq counts arrivals.
record Entry(string Id, string Name, int Score, int Time, long Seq);

// The JSON the client reads and sends; ASP.NET Core writes and reads the names in camel case.
record HighScore(int Score, int Time, string Name, bool Self);
record ScoreQueryResponse(HighScore[] Scores, int Page);
record ScoreSubmit(string? Id, string? Name, int? Score, string? Checksum);
record ScoreReset(string? Id, string? Checksum);
