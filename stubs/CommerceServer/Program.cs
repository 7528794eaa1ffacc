// Stand-in for the store's commerce web server: a small working replacement, in memory, seeded
// from the data files in seed/. Each area adds a static class named *Endpoints with
// Register(IServiceCollection services, string seedDirectory) and Map(WebApplication app).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace CommerceServer
{
    public static class Server
    {
        /// <summary>Builds the server on the given address (http://127.0.0.1:PORT).</summary>
        public static WebApplication Build(string url, string seedDirectory = null)
        {
            seedDirectory ??= Path.Combine(AppContext.BaseDirectory, "seed");
            var builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            var areas = typeof(Server).Assembly.GetTypes()
                .Where(t => t.IsClass && t.IsAbstract && t.IsSealed && t.Name.EndsWith("Endpoints"))
                .OrderBy(t => t.Name)
                .ToList();
            foreach (var area in areas)
            {
                area.GetMethod("Register")?.Invoke(null, new object[] { builder.Services, seedDirectory });
            }
            var app = builder.Build();
            foreach (var area in areas)
            {
                area.GetMethod("Map")?.Invoke(null, new object[] { app });
            }
            return app;
        }

        public static void Main(string[] args)
        {
            var url = args.SkipWhile(a => a != "--urls").Skip(1).FirstOrDefault() ?? "http://127.0.0.1:5080";
            var app = Build(url);
            Console.WriteLine($"CommerceServer listening on {url}");
            app.Run();
        }
    }

    /// <summary>JSON in and out with the same serializer the app's API library uses.</summary>
    public static class Json
    {
        public static IResult Ok(object value) => Results.Text(JsonConvert.SerializeObject(value), "application/json");

        public static T Load<T>(string seedDirectory, string fileName) =>
            JsonConvert.DeserializeObject<T>(File.ReadAllText(Path.Combine(seedDirectory, fileName)));

        public static async Task<T> Read<T>(HttpRequest request)
        {
            using var reader = new StreamReader(request.Body);
            var text = await reader.ReadToEndAsync();
            return string.IsNullOrWhiteSpace(text) ? default : JsonConvert.DeserializeObject<T>(text);
        }
    }
}
