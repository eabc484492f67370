// Stand-in for the QC server, for runs and tests on this machine: it keeps what the program posts
// in memory (upserted by id), answers counts and the ids it accepts, answers GetAimsData and
// GetResultsData from what it holds, serves the control-strip catalogue in controlstrips.json,
// and refuses every licence check.
// Start: dotnet run --project stubs/QcApi -- --urls http://127.0.0.1:5080
// and point the program at it with PHOTOLABQC_API_URL=http://127.0.0.1:5080/QCApi/api/
using System.Text.Json.Nodes;

var app = WebApplication.CreateBuilder(args).Build();
var tables = new Dictionary<string, Dictionary<string, JsonObject>>(StringComparer.OrdinalIgnoreCase);
var catalogue = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "controlstrips.json")))!;
var api = app.MapGroup("/QCApi/api");

List<JsonObject> Rows(string table)
{
    lock (tables)
        return tables.TryGetValue(table, out var rows) ? [.. rows.Values] : [];
}

List<JsonObject> Upsert(string table, JsonNode? body)
{
    var items = (body as JsonArray)?.OfType<JsonObject>().ToList() ?? (body is JsonObject one ? [one] : []);
    lock (tables)
    {
        if (!tables.TryGetValue(table, out var rows))
            tables[table] = rows = new(StringComparer.OrdinalIgnoreCase);
        foreach (var item in items)
            rows[(string)item["id"]!] = item;
    }
    return items;
}

string? Text(JsonObject row, string name) => row[name]?.GetValue<string>();

foreach (var route in new[] { "LabDetails/PostLabDetail", "LabDetails/PostEquipments", "Aims/PostRefStripsSource",
             "Aims/PostReferenceStrips", "Aims/PostOffsetsSources", "Aims/PostReferenceOffsets", "Aims/PostAdjustmentSources",
             "Aims/PostAdjustmentFactors", "Aims/PostAimsSources", "Aims/PostAims", "Results/PostResults", "Results/PostCalculations" })
    api.MapPost(route, async (HttpRequest request) => Upsert(route, await JsonNode.ParseAsync(request.Body)).Count);

api.MapPost("Results/PostResultsSources", async (HttpRequest request) =>
    Upsert("Results/PostResultsSources", await JsonNode.ParseAsync(request.Body)).Select(p => Text(p, "id")));

api.MapGet("Results/GetAimsData", (Guid siteId) => new
{
    siteId,
    aimsSourceIds = Rows("Aims/PostAimsSources").Where(p => Text(p, "siteDetailId") == siteId.ToString()).Select(p => Text(p, "id"))
});

api.MapGet("Results/GetResultsData", (Guid labId) =>
{
    var lab = Rows("LabDetails/PostLabDetail").FirstOrDefault(p => Text(p, "id") == labId.ToString());
    var equipmentIds = Rows("LabDetails/PostEquipments").Where(p => Text(p, "labDetailId") == labId.ToString()).Select(p => Text(p, "id")).ToList();
    return new
    {
        siteId = lab?["siteDetailId"]?.DeepClone(),
        labId = lab == null ? null : (Guid?)labId,
        dateSent = lab?["dateSent"]?.DeepClone(),
        labName = lab == null ? null : Text(lab, "labName"),
        equipmentIds,
        resultsSourceIds = Rows("Results/PostResultsSources").Where(p => equipmentIds.Contains(Text(p, "equipmentId"))).Select(p => Text(p, "id"))
    };
});

foreach (var list in new[] { "ControlStrips", "ControlStripVariants", "ControlStripInputs", "ControlStripResults", "ControlStripLimits" })
    api.MapGet("controlstrips/Get" + list, () => catalogue[list]);

api.MapPost("License6/License6BCheck", () => new
{
    id = Guid.NewGuid(), dateTime = DateTime.UtcNow, message = "Licence not verified by the stand-in server", enabled = false
});

app.Run();
