/*
 * Posts log items as JSON to a fixed URL over HTTP. Each constructor stores the URL and builds a
 * private HttpClient through Initialize. Write stamps an item with the UTC time and current
 * managed thread id and passes it to WriteLogItem. WriteLogItemCallback sends the item without
 * waiting for the response.
 */
using TaldeLix.Core.Enums;
using TaldeLix.Core.Helpers;
using TaldeLix.Core.Loggers;
using TaldeLix.Entities;
using System.Net;
using System.Net.Http.Json;

namespace TaldeLix.Services.Loggers;

public abstract class AcHttpClientLogItemWriter<TLogItem> : AcLogItemWriterBase<TLogItem>
    where TLogItem : class, IAcLogItemClient
{
    protected string _url;
    protected HttpClient _httpClient = null!; 
    protected HttpClientHandler _httpClientHandler = null!;

    protected AcHttpClientLogItemWriter(HttpClient httpClient, string url) : base(AppType.Desktop, LogLevel.Trace)
    {
        _url = url;
        // Only the base address and version settings are copied; requests go through the client
        // built in Initialize, not the one passed in.
        Initialize(httpClient.BaseAddress, httpClient.DefaultRequestVersion, httpClient.DefaultVersionPolicy);
    }
    protected AcHttpClientLogItemWriter(string url, string? categoryName = null) : base(categoryName)
    {
        _url = url;
        // Without a supplied client there is no base address, so _url has to be absolute; requests
        // ask for HTTP/2 and allow a higher version.
        Initialize(null, HttpVersion.Version20, HttpVersionPolicy.RequestVersionOrHigher);
    }
    protected AcHttpClientLogItemWriter(string url, AppType appType, LogLevel logLevel, string? categoryName = null) : base(appType, logLevel, categoryName)
    {
        _url = url;
        Initialize(null, HttpVersion.Version20, HttpVersionPolicy.RequestVersionOrHigher);
    }

    private void Initialize(Uri? baseAddress, Version defaultRequestVersion, HttpVersionPolicy defaultVersionPolicy)
    {
        _httpClientHandler = new HttpClientHandler { };
        // disposeHandler is false, so disposing _httpClient leaves _httpClientHandler undisposed.
        _httpClient = new HttpClient(_httpClientHandler, false) { BaseAddress = baseAddress, DefaultRequestVersion = defaultRequestVersion, DefaultVersionPolicy = defaultVersionPolicy };
    }

    public override void Write(AppType appType, LogLevel logLevel, string logText, string callerMemberName,
        string? categoryName, string? errorType, string? exMessage) => WriteLogItem(CreateLogItem(DateTime.UtcNow,
        appType, Environment.CurrentManagedThreadId, logLevel, logText, callerMemberName, categoryName, errorType, exMessage));

    protected override void WriteLogItemCallback(TLogItem logItem)
    {
        TaskHelper.Forget(_httpClient.PostAsJsonAsync(_url, logItem));
    }
}
