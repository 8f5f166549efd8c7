/*
 * Serves fixed text bodies over HTTP on a free loopback port for the tests. The constructor picks
 * the port, starts the listener and leaves ServeAsync running in the background. ServeAsync
 * answers one request at a time by looking up the request path in the dictionary it was given.
 * Dispose closes the listener, which ends that loop.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Galretor.Tests;

/// <summary>
/// A small HTTP server on 127.0.0.1 that answers the given paths and 404 to anything else.
/// </summary>
public sealed class LoopbackServer : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly Dictionary<string, string> _files;

    public LoopbackServer(Dictionary<string, string> files)
    {
        _files = files;
        BaseUrl = $"http://127.0.0.1:{FreePort()}";
        _listener.Prefixes.Add(BaseUrl + "/");
        _listener.Start();
        _ = Task.Run(ServeAsync);
    }

    public string BaseUrl { get; }

    /// <summary>
    /// A loopback address on which nothing listens.
    /// </summary>
    public static string UnreachableUrl() => $"http://127.0.0.1:{FreePort()}";

    public void Dispose() => _listener.Close();

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception) when (!_listener.IsListening)
            {
                return;
            }

            // Only the path is matched, so "/latest.json?x=1" also gets the body for
            // "/latest.json".
            if (_files.TryGetValue(context.Request.Url!.AbsolutePath, out string? body))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                await context.Response.OutputStream.WriteAsync(bytes);
            }
            else
            {
                context.Response.StatusCode = 404;
            }
            context.Response.Close();
        }
    }

    private static int FreePort()
    {
        // Port 0 lets the system choose a free port; the probe is stopped so the port is free
        // again for the caller.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }
}
