// Stand-in for the kiosk's web API, which can't be had here: a small working server for 127.0.0.1
// that keeps its data in memory, loaded from the JSON data file named first on the command line
// (sample-data.json beside this file). The licence call stands in for a licence server and never
// activates a kiosk.
//   dotnet run --project stubs/HorizonApi -- <data file> --urls http://127.0.0.1:5080
using System.Text.Json.Nodes;

HorizonApi.HorizonServer.Create(args).Run();

namespace HorizonApi
{
    public static class HorizonServer
    {
        /// <summary>
        /// args: the data file, then the host's own options such as --urls.
        /// </summary>
        public static WebApplication Create(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args.Skip(1).ToArray());
            builder.Logging.ClearProviders();
            builder.Services.AddSingleton(new KioskStore(args[0]));
            WebApplication app = builder.Build();
            KioskStore store = app.Services.GetRequiredService<KioskStore>();

            app.MapGet("/licences/{**rest}", (HttpRequest request) => Answer(false,
                "Licence " + request.Path.Value.Substring("/licences/".Length) + " was not activated: this licence server activates no kiosk."));
            app.MapGet("/config/{licence}", (string licence) => Found(store.Kiosk(licence), kiosk => new { success = true, message = "ok", configurations = kiosk["configurations"] }));
            app.MapGet("/config/logo/{licence}", (string licence) =>
            {
                string logo = (string)store.Kiosk(licence)?["logo"];
                return logo == null ? Results.NotFound() : Results.File(File.ReadAllBytes(Path.Combine(store.Folder, logo)), "image/png");
            });
            app.MapGet("/docs/{licence}", (string licence) => Found(store.Kiosk(licence), kiosk => new { success = true, message = "ok", documents = kiosk["documents"] }));
            app.MapGet("/kiosk/{kiosk}/invite/{code}", (string kiosk, string code) =>
                Found(store.Kiosk(kiosk)?["invitations"]?[code], invitation => new { success = true, message = "ok", invitation }));
            app.MapGet("/search/{kiosk}/employee/name/{name}", (string kiosk, string name) => Found(store.Kiosk(kiosk), found => new
            {
                success = true,
                message = "ok",
                employees = found["employees"].AsArray().Where(e => ((string)e["name"]).Contains(name, StringComparison.OrdinalIgnoreCase)).ToArray()
            }));
            app.MapPost("/kiosk/{kiosk}/visitors", (string kiosk, JsonObject visitor) =>
                Found(store.Kiosk(kiosk), found => new { success = true, message = "Visitor stored", visitor_id = store.AddVisitor(kiosk, visitor) }));
            app.MapPost("/kiosk/{kiosk}/visitors/{id}/image", (string kiosk, string id, HttpRequest request) => StoreFile(store, kiosk, id, "visitor", request));
            app.MapPost("/kiosk/{kiosk}/visitors/{id}/signature", (string kiosk, string id, HttpRequest request) => StoreFile(store, kiosk, id, "signature", request));
            app.MapPost("/kiosk/{kiosk}/sync", (string kiosk, JsonObject location) => Found(store.Kiosk(kiosk), found =>
            {
                store.Locations[kiosk] = location;
                Console.WriteLine($"location of kiosk {kiosk}: {location["latitude"]},{location["longitude"]}");
                return new { success = true, message = "Location stored" };
            }));
            return app;
        }

        private static IResult Answer(bool success, string message, int status = 200)
        {
            return Results.Json(new { success, message }, statusCode: status);
        }

        /// <summary>
        /// A miss is success false with a message, as 404.
        /// </summary>
        private static IResult Found<T>(T found, Func<T, object> answer) where T : class
        {
            return found == null ? Answer(false, "Not found", 404) : Results.Json(answer(found));
        }

        private static async Task<IResult> StoreFile(KioskStore store, string kiosk, string id, string field, HttpRequest request)
        {
            IFormFile file = (await request.ReadFormAsync()).Files[field];
            Dictionary<string, byte[]> files = store.Visitor(kiosk, id);
            if (files == null || file == null)
                return Answer(false, "Unknown visitor or no " + field + " file", 404);
            using var bytes = new MemoryStream();
            await file.CopyToAsync(bytes);
            files[field] = bytes.ToArray();
            Console.WriteLine($"{(field == "visitor" ? "picture" : field)} of visitor {id} stored: {bytes.Length} bytes");
            return Answer(true, field + " stored");
        }
    }

    /// <summary>
    /// The data file's kiosks (keyed by kiosk id, which is also the licence id) and what the
    /// kiosks post.
    /// </summary>
    public class KioskStore
    {
        private readonly JsonObject kiosks;
        private int lastVisitorId;
        public string Folder { get; }
        public Dictionary<string, JsonObject> Visitors { get; } = new Dictionary<string, JsonObject>();
        public Dictionary<string, Dictionary<string, byte[]>> VisitorFiles { get; } = new Dictionary<string, Dictionary<string, byte[]>>();
        public Dictionary<string, JsonObject> Locations { get; } = new Dictionary<string, JsonObject>();

        public KioskStore(string dataFile)
        {
            Folder = Path.GetDirectoryName(Path.GetFullPath(dataFile));
            kiosks = JsonNode.Parse(File.ReadAllText(dataFile))["kiosks"].AsObject();
        }

        public JsonNode Kiosk(string id)
        {
            return kiosks[id];
        }

        public string AddVisitor(string kiosk, JsonObject visitor)
        {
            lock (Visitors)
            {
                string id = (++lastVisitorId).ToString();
                visitor["kiosk"] = kiosk;
                Visitors[id] = visitor;
                VisitorFiles[id] = new Dictionary<string, byte[]>();
                Console.WriteLine($"visitor {id} stored for kiosk {kiosk}: {visitor["name"]}, host {visitor["host_name"]}");
                return id;
            }
        }

        public Dictionary<string, byte[]> Visitor(string kiosk, string id)
        {
            return Visitors.TryGetValue(id, out JsonObject visitor) && (string)visitor["kiosk"] == kiosk ? VisitorFiles[id] : null;
        }
    }
}
