/*
 * Contract for reporting the device's form factor and platform as strings.
 */
namespace SyvaTra.Shared.Services;

public interface IFormFactor
{
	public string GetFormFactor();
	public string GetPlatform();
}
