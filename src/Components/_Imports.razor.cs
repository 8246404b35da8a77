/*
 * Declares an empty _Imports class whose Execute method does nothing.
 */
namespace BriviRio.Components;

public class _Imports
{
    protected void Execute() { }
}
