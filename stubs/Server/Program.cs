// Stands in for the remote servers the app talks to, on 127.0.0.1, each under its own path prefix:
// /licence/ (sign-in and licence server; /licencetest/ is its testing variant), /webapi/{provider uid}
// (each provider's Web API), /webmanager/ (log sink), /openweather/, /google/ (geocoding, directions),
// /beta/ (beta-update check).
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Server
{
    internal class Req
    {
        public string Method, Body, Auth, BaseUrl, Note;
        public string[] Seg;
        public IQueryCollection Query;
    }

    internal static class Program
    {
        static async Task Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.ClearProviders();
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            {
                string port = Environment.GetEnvironmentVariable("SERVER_PORT") ?? Environment.GetEnvironmentVariable("PORT") ?? "5080";
                builder.WebHost.UseUrls("http://127.0.0.1:" + port);
            }
            State.DataPath = FindData();
            State.StatePath = Path.GetFullPath(Environment.GetEnvironmentVariable("SERVER_STATE") is string state && state != "" ? state : Path.Combine(AppContext.BaseDirectory, "serverstate.json"));
            State.Load();
            var app = builder.Build();
            app.Run(Serve);
            await app.StartAsync();
            Console.WriteLine("listening on " + string.Join(", ", app.Urls) + ", data file " + State.DataPath + ", state file " + State.StatePath);
            await app.WaitForShutdownAsync();
        }

        /// <summary>SERVER_DATA, else serverdata.json in the working folder, in stubs/Server under it, or next to the project above the build output.</summary>
        static string FindData()
        {
            string env = Environment.GetEnvironmentVariable("SERVER_DATA");
            if (!string.IsNullOrEmpty(env)) return Path.GetFullPath(env);
            foreach (string dir in new[] { ".", "stubs/Server", AppContext.BaseDirectory, Path.Combine(AppContext.BaseDirectory, "../../..") })
            {
                string f = Path.GetFullPath(Path.Combine(dir, "serverdata.json"));
                if (File.Exists(f)) return f;
            }
            throw new FileNotFoundException("serverdata.json not found; set SERVER_DATA");
        }

        static async Task Serve(HttpContext ctx)
        {
            var r = new Req
            {
                Method = ctx.Request.Method,
                Query = ctx.Request.Query,
                Auth = ctx.Request.Headers.Authorization,
                BaseUrl = ctx.Request.Scheme + "://" + ctx.Request.Host,
                Seg = (ctx.Request.Path.Value ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries),
                Body = await new StreamReader(ctx.Request.Body, Encoding.UTF8).ReadToEndAsync()
            };
            int status;
            string body;
            lock (State.Gate)
            {
                try
                {
                    State.Refresh();
                    (status, body) = Dispatch(r);
                    State.Save();
                }
                catch (Exception e)
                {
                    (status, body) = (500, State.Text(State.Reply(null, null, null, 500, e.Message)));
                }
            }
            Console.WriteLine($"{DateTime.Now:HH:mm:ss} {r.Method} {ctx.Request.Path}{ctx.Request.QueryString} {r.Note}-> {status}");
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = r.Seg.FirstOrDefault() == "beta" ? "text/plain; charset=utf-8" : "application/json; charset=utf-8";
            await ctx.Response.WriteAsync(body);
        }

        static (int, string) Dispatch(Req r)
        {
            string[] rest = r.Seg.Skip(1).ToArray();
            switch (r.Seg.FirstOrDefault())
            {
                case "licence":
                case "licencetest":
                    return Licence.Handle(r, rest);
                case "webapi":
                    return WebApi.Handle(r, rest.FirstOrDefault());
                case "webmanager":
                    return Others.Manager(r);
                case "openweather":
                    return Others.Weather(r);
                case "google":
                    return Others.Google(r, rest);
                case "beta":
                    return Others.Beta(r);
            }
            return (404, State.Text(State.Reply(null, null, null, 404, "Not found")));
        }
    }
}
