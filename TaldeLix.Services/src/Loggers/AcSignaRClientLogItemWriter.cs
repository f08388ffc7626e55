using TaldeLix.Core.Enums;
using TaldeLix.Core.Helpers;
using TaldeLix.Core.Loggers;
using TaldeLix.Entities;
using TaldeLix.Entities.LogItems;
using Microsoft.AspNetCore.SignalR.Client;

namespace TaldeLix.Services.Loggers;

public class AcSignaRClientLogItemWriter : AcLogItemWriterBase<AcLogItemClient>
{
    private readonly HubConnection _hubConnection;

    /// <summary>
    /// The connection starts immediately without waiting; StartConnection later covers the case
    /// where that start has not finished.
    /// </summary>
    public AcSignaRClientLogItemWriter(string fullHubName, AppType appType = AppType.Desktop, LogLevel logLevel = LogLevel.Trace, string? categoryName = null) : base(appType, logLevel, categoryName)
    {
        _hubConnection = new HubConnectionBuilder().WithUrl(fullHubName).Build();
        TaskHelper.Forget(_hubConnection.StartAsync());
    }

    public async Task StartConnection()
    {
        // StartAsync is only valid from Disconnected; a connection still in progress is left to
        // the wait below.
        if (_hubConnection.State == HubConnectionState.Disconnected) await _hubConnection.StartAsync();
        // Waits for the Connected state, with 10000, 10 and 25 passed to TaskHelper.WaitToAsync.
        if (_hubConnection.State != HubConnectionState.Connected) await TaskHelper.WaitToAsync(() => _hubConnection.State == HubConnectionState.Connected, 10000, 10, 25);
    }

    public async Task StopConnection()
    {
        await _hubConnection.StopAsync();
        // The connection is disposed, so this writer cannot send again after StopConnection.
        await _hubConnection.DisposeAsync();
    }

    public override void Write(AppType appType, LogLevel logLevel, string logText, string callerMemberName, string? categoryName,
        string? errorType, string? exMessage) => WriteLogItem(CreateLogItem(DateTime.UtcNow, appType, Environment.CurrentManagedThreadId,
        logLevel, logText, callerMemberName, categoryName, errorType, exMessage));

    /// <summary>
    /// Ez nem biztos, hogy a leghelyesebb megoldás, mert nem biztos, hogy uniUtc-ben száll a szerver 
    /// Illetve itt nem csak logikailag helytelen, de azt is meg kell még gondolni, hogy mi a helyes time lenne? ki.küld ideje, vagy a feldolgozás pillanata (itt biztos gyorsabban lesz feldolgozva)!
    /// </summary>
    protected override async void WriteLogItemCallback(AcLogItemClient logItem)
    {
        // Converts the timestamp to UTC before sending; a value whose Kind is already Utc stays
        // unchanged.
        logItem.TimeStampUtc = logItem.TimeStampUtc.ToUniversalTime();

        // Items are dropped silently when the connection cannot be made or did not reach Connected;
        // this method is async void, so a failed start must not escape it.
        try { await StartConnection(); }
        catch (Exception) { return; }

        if (_hubConnection.State != HubConnectionState.Connected) return;
        // "AddLogItem" must match the hub method name on the server.
        TaskHelper.Forget(_hubConnection.SendAsync("AddLogItem", logItem));
    }
}
