/*
 * Calls the showPrompt function of a JavaScript module shipped in this library's static content.
 * The module is imported on the first Prompt call, and later calls reuse it.
 */
using Microsoft.JSInterop;

namespace TaldeLix.Blazor.Components;

public class ExampleJsInterop : IAsyncDisposable
{
    private readonly Lazy<Task<IJSObjectReference>> moduleTask;

    public ExampleJsInterop(IJSRuntime jsRuntime)
    {
        moduleTask = new Lazy<Task<IJSObjectReference>>(() => jsRuntime.InvokeAsync<IJSObjectReference>(
            "import", "./_content/TaldeLix.Blazor.Components/exampleJsInterop.js").AsTask());
    }

    public async ValueTask<string> Prompt(string message)
    {
        var module = await moduleTask.Value;
        return await module.InvokeAsync<string>("showPrompt", message);
    }

    public async ValueTask DisposeAsync()
    {
        // Skips disposal if Prompt never ran, so that disposing never triggers an import.
        if (moduleTask.IsValueCreated)
        {
            var module = await moduleTask.Value;
            await module.DisposeAsync();
        }
    }
}
