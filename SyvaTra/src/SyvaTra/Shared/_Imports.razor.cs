/*
 * Empty class whose Execute method does nothing; doc-comment warnings are muted around it.
 */
#pragma warning disable 1591

namespace SyvaTra.Shared
{
    public class _Imports
    {
        protected void Execute()
        {
        }
    }
}
#pragma warning restore 1591
