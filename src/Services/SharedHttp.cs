/*
 * One HttpClient for the whole process, reused by the update checks and downloads.
 */
using System.Net.Http;

namespace Galretor.Services;

public static class SharedHttp
{
    public static HttpClient Client { get; } = new();
}
