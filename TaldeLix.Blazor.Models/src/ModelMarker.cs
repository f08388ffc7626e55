/*
 * Declares an empty public class with no members, fields or behavior.
 */
namespace TaldeLix.Blazor.Models;

public class ModelMarker
{
}
