// Stands in for ServiceNow and Azure DevOps, one plain HTTP server for both; the records live in memory for as long as
// the server runs, made from what is posted and patched to it:
// - ServiceNow Table API, table pm_project: POST /api/now/table/pm_project creates a project (sys_id, number and the
//   sys_ fields are given here, the rest is the posted fields), PATCH/PUT /api/now/table/pm_project/{sys_id} changes its
//   fields, GET /api/now/table/pm_project/{sys_id} reads it, each answering {"result":{...}} with string values.
// - Azure DevOps: POST {org}/{project}/_apis/wit/workitems/${type} creates a work item from a JSON Patch document,
//   PATCH {org}/_apis/wit/workitems/{id} applies one to it, GET {org}/_apis/wit/workitems/{id} reads it;
//   POST {org}/{project}/_apis/wit/classificationnodes/iterations creates an iteration ({name, attributes{startDate,
//   finishDate}}), PATCH .../classificationnodes/iterations/{name} changes it; POST {org}/{project}/{team}/_apis/work/
//   teamsettings/iterations ({id}) gives an iteration to that team; GET {org}/{project}[/{team}]/_apis/work/teamsettings/
//   iterations lists the team's iterations (those given to it and those given to no team; the default team, without
//   {team}, has only the latter) and GET {org}/{project}/_apis/work/teamsettings/iterations/{id} reads one, its timeFrame
//   (past, current, future) worked out from its dates.
// The creator of a record is the user name of the Basic credentials ("user:password" in base 64) when they hold one.
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Attain.Stubs.ServiceNowDevOps;

/// <summary>
/// Runs one in-memory HTTP server per StartAsync call. Its routes share a singleton Records, whose
/// concurrent dictionaries hold every project, work item and iteration until the app stops.
/// Handlers parse the request body and build or change JsonObject records, locking a stored record
/// while they change it. Records.Next numbers projects, work items and iterations per kind, across
/// all organizations. Credentials are never checked. ServiceNow and Azure DevOps refuse a request
/// without valid credentials, but here any Authorization header, or none, is accepted and only
/// names the creator.
/// </summary>
public static class ServiceNowDevOpsStandIn
{
    /// <summary>The records of one running stand-in.</summary>
    private sealed class Records
    {
        public readonly ConcurrentDictionary<string, JsonObject> Projects = new(StringComparer.OrdinalIgnoreCase);
        public readonly ConcurrentDictionary<int, JsonObject> WorkItems = new();
        public readonly ConcurrentDictionary<string, JsonObject> Iterations = new(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentDictionary<string, int> _last = new();
        /// <summary>The next number of a kind of record: 1, 2, ...</summary>
        public int Next(string kind) => _last.AddOrUpdate(kind, 1, (_, last) => last + 1);
    }

    /// <summary>Starts the stand-in on 127.0.0.1:<paramref name="port"/> (0: a free port; see <see cref="Address"/>).</summary>
    public static async Task<WebApplication> StartAsync(int port)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        builder.Services.AddSingleton<Records>();
        var app = builder.Build();

        app.MapPost("/api/now/table/pm_project", CreateProjectAsync);
        app.MapMethods("/api/now/table/pm_project/{sysId}", ["PATCH", "PUT"], UpdateProjectAsync);
        app.MapGet("/api/now/table/pm_project/{sysId}", (string sysId, Records records) =>
            records.Projects.TryGetValue(sysId, out var project) ? Results.Json(new JsonObject { ["result"] = project.DeepClone() }) : NoProject());

        app.MapPost("/{org}/{project}/_apis/wit/workitems/${type}", CreateWorkItemAsync);
        app.MapMethods("/{org}/_apis/wit/workitems/{id:int}", ["PATCH"], UpdateWorkItemAsync);
        app.MapGet("/{org}/_apis/wit/workitems/{id:int}", (int id, Records records) =>
            records.WorkItems.TryGetValue(id, out var item) ? Results.Json(item) : Results.NotFound(Message($"TF401232: Work item {id} does not exist.")));

        app.MapPost("/{org}/{project}/_apis/wit/classificationnodes/iterations", CreateIterationAsync);
        app.MapMethods("/{org}/{project}/_apis/wit/classificationnodes/iterations/{name}", ["PATCH"], UpdateIterationAsync);
        app.MapGet("/{org}/{project}/_apis/work/teamsettings/iterations", (HttpContext context, string org, string project, Records records) =>
            TeamIterations(context, org, project, null, records));
        app.MapGet("/{org}/{project}/{team}/_apis/work/teamsettings/iterations", (HttpContext context, string org, string project, string team, Records records) =>
            TeamIterations(context, org, project, team, records));
        app.MapPost("/{org}/{project}/{team}/_apis/work/teamsettings/iterations", AddTeamIterationAsync);
        app.MapGet("/{org}/{project}/_apis/work/teamsettings/iterations/{id}", (HttpContext context, string org, string project, string id, Records records) =>
        {
            var node = records.Iterations.Values.FirstOrDefault(n => string.Equals((string)n["project"], project, StringComparison.OrdinalIgnoreCase) && (string)n["identifier"] == id);
            return node is null ? Results.NotFound(Message($"The iteration {id} does not exist.")) : Results.Json(TeamIteration(context, org, project, node));
        });

        await app.StartAsync();
        return app;
    }

    /// <summary>The address the started stand-in listens on, e.g. http://127.0.0.1:41234/ .</summary>
    public static string Address(WebApplication app) =>
        app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First().TrimEnd('/') + "/";

    // ServiceNow

    private static async Task<IResult> CreateProjectAsync(HttpContext context, Records records)
    {
        if (await JsonNode.ParseAsync(context.Request.Body) is not JsonObject fields)
            return Results.BadRequest(new JsonObject { ["error"] = new JsonObject { ["message"] = "The body is not a JSON object." }, ["status"] = "failure" });
        var now = ServiceNowTime();
        var project = new JsonObject
        {
            ["sys_id"] = Guid.NewGuid().ToString("N"),
            ["number"] = $"PRJ{records.Next("project") + 10000:D7}",
            ["sys_created_by"] = User(context) ?? "admin",
            ["sys_created_on"] = now,
            ["sys_updated_by"] = User(context) ?? "admin",
            ["sys_updated_on"] = now,
            ["sys_mod_count"] = "0"
        };
        foreach (var (name, value) in fields)
            if (!project.ContainsKey(name))
                project[name] = Text(value);
        records.Projects[(string)project["sys_id"]] = project;
        return Results.Json(new JsonObject { ["result"] = project.DeepClone() }, statusCode: StatusCodes.Status201Created);
    }

    private static async Task<IResult> UpdateProjectAsync(HttpContext context, string sysId, Records records)
    {
        if (!records.Projects.TryGetValue(sysId, out var project))
            return NoProject();
        if (await JsonNode.ParseAsync(context.Request.Body) is not JsonObject fields)
            return Results.BadRequest(new JsonObject { ["error"] = new JsonObject { ["message"] = "The body is not a JSON object." }, ["status"] = "failure" });
        lock (project)
        {
            foreach (var (name, value) in fields)
                if (name != "sys_id")
                    project[name] = Text(value);
            project["sys_updated_by"] = User(context) ?? "admin";
            project["sys_updated_on"] = ServiceNowTime();
            project["sys_mod_count"] = (int.Parse((string)project["sys_mod_count"]) + 1).ToString();
            return Results.Json(new JsonObject { ["result"] = project.DeepClone() });
        }
    }

    private static IResult NoProject() => Results.NotFound(new JsonObject
    {
        ["error"] = new JsonObject { ["message"] = "No Record found", ["detail"] = "Record doesn't exist or ACL restricts the record retrieval" },
        ["status"] = "failure"
    });

    private static string ServiceNowTime() => DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");

    /// <summary>A field value as the Table API gives it: a string (an empty one for null).</summary>
    private static string Text(JsonNode value) => value switch
    {
        null => string.Empty,
        JsonValue v when v.TryGetValue<string>(out var s) => s,
        _ => value.ToJsonString()
    };

    // Azure DevOps

    private static async Task<IResult> CreateWorkItemAsync(HttpContext context, string org, string project, string type, Records records)
    {
        if (await JsonNode.ParseAsync(context.Request.Body) is not JsonArray patch)
            return Results.BadRequest(Message("The body is not a JSON Patch document."));
        var id = records.Next("workitem");
        var now = DateTime.UtcNow.ToString("o");
        var creator = new JsonObject { ["displayName"] = User(context) ?? "Project Collection Administrator" };
        var item = new JsonObject
        {
            ["id"] = id,
            ["rev"] = 1,
            ["fields"] = new JsonObject
            {
                ["System.TeamProject"] = project,
                ["System.WorkItemType"] = type,
                ["System.State"] = "New",
                ["System.CreatedDate"] = now,
                ["System.CreatedBy"] = creator,
                ["System.ChangedDate"] = now,
                ["System.ChangedBy"] = creator.DeepClone()
            },
            ["url"] = $"{Base(context)}{org}/_apis/wit/workItems/{id}"
        };
        var error = Apply(patch, item["fields"].AsObject());
        if (error != null)
            return Results.BadRequest(Message(error));
        records.WorkItems[id] = item;
        return Results.Json(item);
    }

    private static async Task<IResult> UpdateWorkItemAsync(HttpContext context, int id, Records records)
    {
        if (!records.WorkItems.TryGetValue(id, out var item))
            return Results.NotFound(Message($"TF401232: Work item {id} does not exist."));
        if (await JsonNode.ParseAsync(context.Request.Body) is not JsonArray patch)
            return Results.BadRequest(Message("The body is not a JSON Patch document."));
        lock (item)
        {
            var fields = item["fields"].AsObject().DeepClone().AsObject();
            var error = Apply(patch, fields);
            if (error != null)
                return Results.BadRequest(Message(error));
            fields["System.ChangedDate"] = DateTime.UtcNow.ToString("o");
            fields["System.ChangedBy"] = new JsonObject { ["displayName"] = User(context) ?? "Project Collection Administrator" };
            item["fields"] = fields;
            item["rev"] = (int)item["rev"] + 1;
            return Results.Json(item);
        }
    }

    /// <summary>Applies the add/replace/remove operations of a JSON Patch document on /fields/{name}; answers the error, if any.</summary>
    private static string Apply(JsonArray patch, JsonObject fields)
    {
        foreach (var operation in patch)
        {
            var op = (string)operation?["op"];
            var path = (string)operation?["path"] ?? string.Empty;
            // Only /fields/ paths and the add, replace and remove operations are taken. Azure
            // DevOps also accepts the test operation and paths such as /relations/- for links,
            // which fail here with 400.
            if (!path.StartsWith("/fields/", StringComparison.Ordinal))
                return $"The path '{path}' is not a field of the work item.";
            var name = path["/fields/".Length..];
            switch (op)
            {
                case "add" or "replace":
                    fields[name] = operation["value"]?.DeepClone();
                    break;
                case "remove":
                    fields.Remove(name);
                    break;
                default:
                    return $"The operation '{op}' is not supported.";
            }
        }
        return null;
    }

    private static async Task<IResult> CreateIterationAsync(HttpContext context, string org, string project, Records records)
    {
        var body = await JsonNode.ParseAsync(context.Request.Body);
        var name = (string)body?["name"];
        if (string.IsNullOrWhiteSpace(name))
            return Results.BadRequest(Message("The iteration has no name."));
        if (records.Iterations.Values.Any(n => string.Equals((string)n["project"], project, StringComparison.OrdinalIgnoreCase) && string.Equals((string)n["name"], name, StringComparison.OrdinalIgnoreCase)))
            return Results.Conflict(Message($"The iteration '{name}' already exists."));
        var node = new JsonObject
        {
            ["id"] = records.Next("iteration"),
            ["identifier"] = Guid.NewGuid().ToString(),
            ["name"] = name,
            ["structureType"] = "iteration",
            ["hasChildren"] = false,
            ["attributes"] = body["attributes"]?.DeepClone() ?? new JsonObject(),
            ["project"] = project
        };
        records.Iterations[(string)node["identifier"]] = node;
        return Results.Json(ClassificationNode(context, org, project, node), statusCode: StatusCodes.Status201Created);
    }

    private static async Task<IResult> UpdateIterationAsync(HttpContext context, string org, string project, string name, Records records)
    {
        var node = records.Iterations.Values.FirstOrDefault(n => string.Equals((string)n["project"], project, StringComparison.OrdinalIgnoreCase) && string.Equals((string)n["name"], name, StringComparison.OrdinalIgnoreCase));
        if (node is null)
            return Results.NotFound(Message($"The iteration '{name}' does not exist."));
        var body = await JsonNode.ParseAsync(context.Request.Body);
        lock (node)
        {
            if (body?["name"] is JsonNode newName)
                node["name"] = (string)newName;
            if (body?["attributes"] is JsonObject attributes)
                foreach (var (key, value) in attributes)
                    node["attributes"][key] = value?.DeepClone();
            return Results.Json(ClassificationNode(context, org, project, node));
        }
    }

    /// <summary>The iterations of a team: those given to it and those given to no team (only these for the default team, null).</summary>
    private static IResult TeamIterations(HttpContext context, string org, string project, string team, Records records)
    {
        // Iterations given to no team are listed for every team here. In Azure DevOps, an
        // iteration appears only in the lists of the teams it was added to.
        var value = new JsonArray(records.Iterations.Values.Where(n => string.Equals((string)n["project"], project, StringComparison.OrdinalIgnoreCase)
                && (n["team"] is null || team is not null && string.Equals((string)n["team"], team, StringComparison.OrdinalIgnoreCase)))
            .Select(n => (JsonNode)TeamIteration(context, org, project, n)).ToArray());
        return Results.Json(new JsonObject { ["count"] = value.Count, ["value"] = value });
    }

    private static async Task<IResult> AddTeamIterationAsync(HttpContext context, string org, string project, string team, Records records)
    {
        var id = (string)(await JsonNode.ParseAsync(context.Request.Body))?["id"] ?? "";
        if (!records.Iterations.TryGetValue(id, out var node) || !string.Equals((string)node["project"], project, StringComparison.OrdinalIgnoreCase))
            return Results.NotFound(Message($"The iteration {id} does not exist."));
        lock (node)
        {
            // Each iteration holds one team, so adding it to a second team takes it from the
            // first. Azure DevOps lets several teams select the same iteration.
            node["team"] = team;
            return Results.Json(TeamIteration(context, org, project, node));
        }
    }

    private static JsonObject ClassificationNode(HttpContext context, string org, string project, JsonObject node)
    {
        var answer = node.DeepClone().AsObject();
        answer.Remove("project");
        answer.Remove("team");
        answer["path"] = $"\\{project}\\Iteration\\{node["name"]}";
        answer["url"] = $"{Base(context)}{org}/{project}/_apis/wit/classificationNodes/Iterations/{Uri.EscapeDataString((string)node["name"])}";
        return answer;
    }

    /// <summary>An iteration as the team settings give it: its dates and where it stands against today.</summary>
    private static JsonObject TeamIteration(HttpContext context, string org, string project, JsonObject node)
    {
        var start = Date(node["attributes"]?["startDate"]);
        var finish = Date(node["attributes"]?["finishDate"]);
        var today = DateTime.UtcNow.Date;
        var timeFrame = finish < today ? "past" : start <= today && today <= finish ? "current" : "future";
        return new JsonObject
        {
            ["id"] = (string)node["identifier"],
            ["name"] = (string)node["name"],
            ["path"] = $"{project}\\{node["name"]}",
            ["attributes"] = new JsonObject
            {
                ["startDate"] = node["attributes"]?["startDate"]?.DeepClone(),
                ["finishDate"] = node["attributes"]?["finishDate"]?.DeepClone(),
                ["timeFrame"] = timeFrame
            },
            ["url"] = $"{Base(context)}{org}/{project}/_apis/work/teamsettings/iterations/{node["identifier"]}"
        };
    }

    private static DateTime? Date(JsonNode value) =>
        DateTime.TryParse((string)value, null, System.Globalization.DateTimeStyles.AdjustToUniversal, out var date) ? date.Date : null;

    private static JsonObject Message(string message) => new() { ["message"] = message, ["typeKey"] = "InvalidOperationException" };

    // Both

    private static string Base(HttpContext context) => $"{context.Request.Scheme}://{context.Request.Host}/";

    /// <summary>The user name of Basic credentials, when they hold one.</summary>
    private static string User(HttpContext context)
    {
        var header = context.Request.Headers.Authorization.ToString();
        if (!header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            return null;
        try
        {
            var user = Encoding.UTF8.GetString(Convert.FromBase64String(header["Basic ".Length..].Trim())).Split(':')[0];
            return user.Length > 0 ? user : null;
        }
        catch (FormatException)
        {
            return null;
        }
    }
}
