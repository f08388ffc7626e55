/*
 * Extension methods on the DevExpress Blazor dialog service that show either an alert or a
 * confirmation box. Both build their options through one shared factory, so every box gets the
 * same fields set.
 */
using DevExpress.Blazor;

namespace SyvaTra.Shared.Extensions;

public static class DevexpressComponentExtensions
{
    public static async Task ShowMessageBoxAsync(this IDialogService messageBox, string title, string text,
        MessageBoxRenderStyle messageBoxRenderStyle)
    {
        var messageBoxOptions = CreateMessageBoxOptions(title, text, messageBoxRenderStyle);
        await messageBox.AlertAsync(messageBoxOptions);
    }

    public static async Task<bool> ShowConfirmBoxAsync(this IDialogService messageBox, string title,
        string text, MessageBoxRenderStyle messageBoxRenderStyle)
    {
        var messageBoxOptions = CreateMessageBoxOptions(title, text, messageBoxRenderStyle);
        // Awaits the user's choice and passes the service's boolean answer back unchanged.
        return await messageBox.ConfirmAsync(messageBoxOptions);
    }

    private static MessageBoxOptions CreateMessageBoxOptions(string title, string text,
        MessageBoxRenderStyle messageBoxRenderStyle)
    {
        // The icon is always turned off, whatever render style the caller picks.
        return new MessageBoxOptions
            { Title = title, Text = text, RenderStyle = messageBoxRenderStyle, ShowIcon = false };
    }
}
