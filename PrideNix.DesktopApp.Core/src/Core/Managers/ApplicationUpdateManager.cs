/*
 * Declares an internal manager class that has no members.
 */
namespace PrideNix.DesktopApp.Core.Managers
{
    internal class ApplicationUpdateManager
    {
    }
}
