/*
 * Receives log items sent by SignalR clients and passes each one to the injected logger. The
 * server replaces the item's timestamp with its own UTC clock first, and a null item is logged as
 * an error instead.
 */
using TaldeLix.Core.Consts;
using TaldeLix.Core.Extensions;
using TaldeLix.Core.Loggers;
using TaldeLix.Core.Serializers.Jsons;
using TaldeLix.Entities.Server.LogItems;
using Microsoft.AspNetCore.SignalR;

namespace TaldeLix.Services.Server.SignalRs;

public class AcLoggerSignalRHub<TLogger> : Hub where TLogger : IAcLoggerBase
{
    private TLogger _logger;

    /// <summary>
    /// Injectable konstruktor – DI fogja injektálni az implementációt.
    /// </summary>
    public AcLoggerSignalRHub(TLogger logger) => _logger = logger;

    public void AddLogItem(AcLogItem logItem)
    {
        try
        {
            if (logItem == null)
            {
                _logger.Error("AddLogItem; LogItem == null");
                return;
            }

            // Any timestamp the client sent is overwritten here, so every stored entry uses server
            // time.
            logItem.TimeStampUtc = DateTime.UtcNow;
            
            _logger.Write(logItem);
        }
        catch (Exception ex)
        {
            // Failures go to the console, not the logger. Because every exception is caught here,
            // none reaches the SignalR caller.
            Console.WriteLine($"ERROR!!! {nameof(AcLoggerSignalRHub<TLogger>)}->AddLogItem; ex: {ex.Message}{AcEnv.NL}{AcEnv.NL}{ex}");
        }
    }
}
