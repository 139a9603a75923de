// Loopback replacement for the outside web APIs: starts one HTTP server on 127.0.0.1 and hands each request to the API of its Host header.
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

string data = null;
int port = 8080;
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--data") data = args[i + 1];
    else if (args[i] == "--port") port = int.Parse(args[i + 1]);
}
if (data == null || !Directory.Exists(data))
{
    Console.Error.WriteLine("usage: Servers --data <folder> --port <port>");
    return 2;
}

var apis = new Servers.Apis(Path.GetFullPath(data));
var builder = WebApplication.CreateSlimBuilder();
builder.Logging.ClearProviders();
// Serves plain HTTP on loopback only, while the real services such as Facebook's are reached over
// HTTPS.
builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port));
var app = builder.Build();
app.Run(apis.Handle);
await app.StartAsync();
var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
Console.WriteLine("Servers listening on " + address + " with data " + Path.GetFullPath(data));
await app.WaitForShutdownAsync();
return 0;
