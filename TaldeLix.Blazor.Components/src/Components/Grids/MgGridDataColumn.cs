using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TaldeLix.Blazor.Components.Components.Grids;

/// <summary>
/// Extended DxGridDataColumn with InfoPanelOrder parameter and URL link cell rendering.
/// InfoPanelOrder controls the display order in MgGridInfoPanel.
/// Columns with ShowInInfoPanel=false are hidden from the info panel sidebar.
/// </summary>
public class MgGridDataColumn : DxGridDataColumn
{
    /// <summary>
    /// Link template whose {PropertyName} placeholders are filled from the row item.
    /// </summary>
    private string _urlLink;
    private bool _isInitialized;

    [Parameter] 
    public string InfoPanelDisplayFormat { get; set; }
    
    [Parameter]
    public string UrlLink
    {
        get => _urlLink;
        set
        {
            // Setting the same value again does nothing, so the template is not rebuilt
            // needlessly.
            if (_urlLink == value) return;
            _urlLink = value;
            
            // Only update if already initialized (parameters set by framework)
            if (_isInitialized)
            {
                // Before the first OnParametersSet the template is built there, so the setter
                // skips it.
                UpdateCellDisplayTemplate();
            }
        }
    }

    /// <summary>
    /// Builds the link template each time parameters are set, after the base class has applied
    /// them.
    /// </summary>
    protected override void OnParametersSet()
    {
        base.OnParametersSet();
        _isInitialized = true;
        
        // Update template after parameters are set
        UpdateCellDisplayTemplate();
    }

    private void UpdateCellDisplayTemplate()
    {
        // With an empty or blank UrlLink the cell template is left as it was.
        if (!string.IsNullOrWhiteSpace(_urlLink))
        {
            CellDisplayTemplate = context =>
            {
                return builder =>
                {
                    // The address is built at render time, so it follows the current row values
                    // and the current UrlLink.
                    if (string.IsNullOrWhiteSpace(_urlLink))
                    {
                        builder.AddContent(5, context.DisplayText);
                        return;
                    }
                    var url = BuildUrlFromTemplate(_urlLink, context.DataItem);
                    builder.OpenElement(0, "a");
                    builder.AddAttribute(1, "href", url);
                    // Each link opens in a new browser tab.
                    builder.AddAttribute(2, "target", "_blank");
                    builder.AddAttribute(3, "style", "text-decoration: underline; color: inherit;");
                    builder.AddContent(4, context.DisplayText);
                    builder.CloseElement();
                };
            };
        }
    }

    /// <summary>
    /// Example: "/items/{Id}" with Id = 42 gives "/items/42"; "{Missing}" stays as it is when no
    /// such public property exists.
    /// </summary>
    internal static string BuildUrlFromTemplate(string template, object dataItem)
    {
        // With no data item the template is returned with its placeholders unfilled.
        if (dataItem is null) return template;
        
        return System.Text.RegularExpressions.Regex.Replace(template, @"{([^}]+)}", match =>
        {
            var propertyName = match.Groups[1].Value;
            var property = dataItem.GetType().GetProperty(propertyName);
            
            if (property != null)
            {
                var value = property.GetValue(dataItem);
                // A property holding null is replaced with an empty string.
                return value?.ToString() ?? string.Empty;
            }
            
            return match.Value;
        });
    }
    
    /// <summary>
    /// Controls whether this column is visible in <see cref="MgGridInfoPanel"/>.
    /// Default is true (visible).
    /// </summary>
    [Parameter]
    public bool ShowInInfoPanel { get; set; } = true;
    
    /// <summary>
    /// Controls the display order in <see cref="MgGridInfoPanel"/>.
    /// </summary>
    [Parameter]
    public int InfoPanelOrder { get; set; } = int.MaxValue;

}
