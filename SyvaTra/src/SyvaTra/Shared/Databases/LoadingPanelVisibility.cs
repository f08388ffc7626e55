/*
 * Holds one process-wide, mutable loading-panel visibility flag, initially false.
 */
namespace SyvaTra.Shared.Databases;

public static class LoadingPanelVisibility
{
	public static bool Visible = false;
}
