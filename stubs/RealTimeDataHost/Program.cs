/*
 * STAND-IN for the host's RealTimeData service, its part of a call and no more:
 *   dotnet run --project stubs/RealTimeDataHost -- <DataService> <Action> [request.json]
 * opens the tenant (ELROZA_DB, Mandant ELROZA_MANDANT, default 1), creates the data service by its
 * class name from the RealTimeData assembly, sets its Mandant, calls the action with the request
 * (an object's values become fields, an array of objects a child set of rows) and prints Status,
 * Messages and Data as JSON. Log lines go to standard error.
 */
using MiraTra.Sage100.Elroza.RealTimeData.DataServices;
using Sagede.OfficeLine.Engine;
using Sagede.OfficeLine.Shared.RealTimeData;
using Sagede.Shared.RealTimeData.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

if (args.Length < 2)
{
    Console.Error.WriteLine("usage: RealTimeDataHost <DataService> <Action> [request.json]");
    return 2;
}

var type = typeof(VKBeleg).Assembly.GetTypes().FirstOrDefault(t => t.Name == args[0] && typeof(DataServiceBase).IsAssignableFrom(t) && !t.IsAbstract);
if (type == null)
{
    Console.Error.WriteLine($"No data service named {args[0]}.");
    return 2;
}

var service = (DataServiceBase)Activator.CreateInstance(type);
service.Mandant = new Mandant(short.Parse(Environment.GetEnvironmentVariable("ELROZA_MANDANT") ?? "1"));
var data = args.Length > 2 ? ToContainer(new Row(), JsonDocument.Parse(File.ReadAllText(args[2])).RootElement) : new DataContainer();
var request = new DataActionRequest();

object result = args[1] switch
{
    "Create" => service.Create(new DataActionRequest<DataContainer> { Data = data }),
    "Update" => service.Update(new DataActionRequest<DataContainer> { Data = data }),
    "GetItem" => service.GetItem(request),
    "GetTemplate" => service.GetTemplate(request),
    "GetList" => service.GetList(request),
    "Delete" => service.Delete(request),
    "Execute" => service.Execute(new DataServiceExecuteRequest()),
    _ => null
};

JsonObject answer = result switch
{
    DataServiceExecuteResponse response => new JsonObject { ["Status"] = "Error", ["Messages"] = new JsonArray(response.Error?.Message) },
    DataActionResult actionResult => new JsonObject
    {
        ["Status"] = actionResult.Status.ToString(),
        ["Messages"] = new JsonArray(actionResult.Messages.Select(m => (JsonNode)m.Message).ToArray()),
        ["Data"] = ToJson(result.GetType().GetProperty("Data")?.GetValue(result))
    },
    _ => null
};
if (answer == null)
{
    Console.Error.WriteLine($"No action named {args[1]}.");
    return 2;
}
Console.WriteLine(answer.ToJsonString(new JsonSerializerOptions { WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
return 0;

static DataContainer ToContainer(DataContainer container, JsonElement json)
{
    foreach (var property in json.EnumerateObject())
    {
        if (property.Value.ValueKind == JsonValueKind.Array)
        {
            var rows = new RowSet();
            rows.AddRange(property.Value.EnumerateArray().Select(item => ToContainer(new Row(), item)));
            container.SetChild(rows, property.Name);
        }
        else
        {
            container.Fill(property.Name, property.Value.ValueKind switch
            {
                JsonValueKind.String => property.Value.GetString(),
                JsonValueKind.Number => property.Value.TryGetInt64(out long number) ? number : property.Value.GetDecimal(),
                JsonValueKind.True => true,
                JsonValueKind.False => false,
                _ => null
            });
        }
    }
    return container;
}

static JsonNode ToJson(object data) => data switch
{
    DataContainerSet set => new JsonArray(set.Select(ToJson).ToArray()),
    DataContainer container => new JsonObject(container.Fields
        .Select(f => KeyValuePair.Create(f.Key, f.Value is DBNull ? null : JsonSerializer.SerializeToNode(f.Value)))
        .Concat(container.Children.Select(c => KeyValuePair.Create(c.Key, ToJson(c.Value))))),
    _ => null
};
