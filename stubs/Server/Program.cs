// Replacement servers on 127.0.0.1: the sync buckets at /BFSGW/buckets.ashx/{bucket}, blank placeholder
// images at /img/..., and the push registration at /api/api.ashx/json/syncreply/AndroidDeviceRegistration. Run: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Server
{
	public static class Program
	{
		public static void Main (string[] args) => Build (args).Run ();

		/// <summary>The server: --content DIR (default: content/ beside the program), --static for a static bucket server.</summary>
		public static WebApplication Build (string[] args)
		{
			var builder = WebApplication.CreateBuilder (args);
			builder.Logging.ClearProviders ();
			builder.Services.AddSingleton (new Push (Path.Combine (AppContext.BaseDirectory, "push-keys.json")));
			var app = builder.Build ();
			var contentIndex = Array.IndexOf (args, "--content");
			var buckets = new Buckets (contentIndex >= 0 ? args [contentIndex + 1] : Path.Combine (AppContext.BaseDirectory, "content")) {
				Static = Array.IndexOf (args, "--static") >= 0
			};

			async Task bucket (HttpContext ctx, string name, int? revision)
			{
				var body = await new StreamReader (ctx.Request.Body).ReadToEndAsync ();
				var server = ctx.Request.Scheme + "://" + ctx.Request.Host;
				Console.WriteLine ("{0} {1} {2}", ctx.Request.Method, ctx.Request.Path, body);
				var reply = buckets.Handle (name, body, revision, server + "/BFSGW/buckets.ashx", server);
				ctx.Response.ContentType = "application/json";
				await ctx.Response.WriteAsync (reply.ToJsonString ());
			}
			app.MapMethods ("/BFSGW/buckets.ashx", new[] { "GET", "POST" }, ctx => bucket (ctx, null, null));
			app.MapMethods ("/BFSGW/buckets.ashx/{name}", new[] { "GET", "POST" }, ctx => bucket (ctx, (string)ctx.Request.RouteValues ["name"], null));
			app.MapMethods ("/BFSGW/buckets.ashx/{name}/{revision:int}", new[] { "GET", "POST" },
				ctx => bucket (ctx, (string)ctx.Request.RouteValues ["name"], int.Parse ((string)ctx.Request.RouteValues ["revision"])));
			// Any image path, whether or not such an image exists, gets the same blank PNG with a
			// success status, so the app never sees a missing image.
			app.MapGet ("/img/{**path}", () => Results.Bytes (BlankPng, "image/png"));
			var push = app.Services.GetRequiredService<Push> ();
			app.MapPost ("/api/api.ashx/json/syncreply/AndroidDeviceRegistration", async ctx => {
				var reply = push.Register (await new StreamReader (ctx.Request.Body).ReadToEndAsync ());
				ctx.Response.ContentType = "application/json";
				await ctx.Response.WriteAsync (reply.ToJsonString ());
			});
			return app;
		}

		/// <summary>A blank 4x3 grey PNG.</summary>
		public static readonly byte[] BlankPng = Convert.FromBase64String (
			"iVBORw0KGgoAAAANSUhEUgAAAAQAAAADCAIAAAA7ljmRAAAADklEQVR4nGM4gwQYcHIAL60csTNOmkgAAAAASUVORK5CYII=");
	}
}
