/*
 * Shared client constants and settings: database table names for entity mappings, hub names and
 * SignalR timing, email template names with the placeholder names each template takes, and the
 * default locale, base URL, sender address and client log level. The const members are
 * compile-time values that attributes can use. The static members are plain mutable fields, read
 * at the moment other code uses them.
 */
namespace DraleLix.Common;

public static class DraleLixConstClient
{
    #region DbTableNames

    /// <summary>
    /// Entities such as Files and StockQuantityHistoryExt pass these names into their Table
    /// attributes, and attribute arguments must be constants.
    /// </summary>
    public const string PalletDbTableName = "fbPallet";
    public const string FilesDbTableName = "fbFiles";
    public const string PartnerDbTableName = "fbPartner";
    public const string OrderItemPalletDbTableName = "fbOrderItemPallet";
    public const string ShippingDbTableName = "fbShipping";
    public const string ShippingItemDbTableName = "fbShippingItem";
    public const string ShippingItemPalletDbTableName = "fbShippingItemPallet";
    public const string ShippingDocumentDbTableName = "fbShippingDocument";
    public const string ShippingDocumentToFilesDbTableName = "fbShippingDocumentToFiles";
    public const string StockQuantityHistoryExtDbTableName = "fbStockQuantityHistoryExt";

    public const string StockTakingDbTableName = "fbStockTaking";
    public const string StockTakingItemDbTableName = "fbStockTakingItem";
    public const string StockTakingItemPalletDbTableName = "fbStockTakingItemPallet";
    public const string CustomerCreditDbTableName = "fbCustomerCredit";

    #endregion

    public static string DefaultLocale = "en-US";
    /// <summary>
    /// The log writer appends "/" and LoggerHubName to this value in its constructor, so a change
    /// here only reaches writers created afterwards.
    /// </summary>
    public static string BaseUrl = "https://shop.customer.example";


    public static string DefaultHubName = "fbHub";
    public static string LoggerHubName = "loggerHub";
    public static bool SignalRSerializerDiagnosticLog = false;
    /// <summary>
    /// Both intervals are in seconds, and the timeout is three keep-alive intervals (3 × 60 = 180).
    /// </summary>
    public static long SignalRKeepAliveIntervalSecond = 60; //ping 1 percenkent
    public static long SignarlRTimeoutIntervalSecond = 3 * 60; //Kliens 3 percig vár a szerverre

    public static string WelcomeEmailTemplateName = "WelcomeEmailTemplate";
    public static string NewTransferEmailTemplateName = "NewTransferEmailTemplate";
    public static string TransferModifiedEmailTemplateName = "TramsferModifiedEmailTemplate";
    public static string ForgotPasswordEmailTemplateName = "ForgotPasswordEmailTemplate";
    public static string GeneralEmailTemplateName = "GeneralEmailTemplate";

    /// <summary>
    /// Each list names the placeholders of the template with the matching name. Welcome and
    /// ForgotPassword take the same four names, held in separate list instances.
    /// </summary>
    public static List<string> WelcomeEmailParameters = new List<string>
        {"UserName", "SettingBaseUrl", "UserId", "Token" };
    public static List<string> ForgotPasswordEmailParameters = new List<string>
        {"UserName", "SettingBaseUrl", "UserId", "Token" };
    public static List<string> NewTransferEmailParameters = new List<string>
        {"UserName", "FromAddress", "ToAddress", "Appointment", "FullName", "PassengerCount", "LuggageCount", "SettingBaseUrl", "TransferId" };
    public static List<string> GeneralEmailParameters = new List<string>
        {"UserName", "MessageBody", "SettingBaseUrl", "UserId"};

    public static string SystemEmailAddress = "test@company.example";

    public static TaldeLix.Core.Loggers.LogLevel DefaultLogLevelClient = TaldeLix.Core.Loggers.LogLevel.Error;
}
