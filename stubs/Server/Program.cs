// Stands in for the app's backend: entry point of the server stand-in. Start it with
// `dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080`.
using System.Reflection;

namespace AttendMobile.StubServer;

public static class Program
{
    public static void Main(string[] args) => ServerApp.Build(args).Run();
}

/// <summary>Builds the server so that tests can start it in-process (add --urls, then StartAsync).
/// The data folder is "data" under the content root (this project's folder), unless the
/// configuration key DataDir names another.</summary>
public static class ServerApp
{
    public static WebApplication Build(string[] args)
    {
        var dir = typeof(ServerApp).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(m => m.Key == "ServerDir")?.Value;
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args,
            ContentRootPath = Directory.Exists(dir) ? dir : AppContext.BaseDirectory,
        });
        var store = new Store(builder.Configuration["DataDir"] ?? Path.Combine(builder.Environment.ContentRootPath, "data"));
        builder.Services.AddSingleton(store);
        var app = builder.Build();
        // A phone's network never answers at once. Without a short delay, an answer from a server
        // in the same process can arrive before the app awaits it, which no phone would see.
        app.Use(async (context, next) => { await Task.Delay(5); await next(); });
        Api.Map(app, store);
        return app;
    }
}
