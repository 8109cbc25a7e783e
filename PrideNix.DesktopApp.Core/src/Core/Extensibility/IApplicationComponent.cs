namespace PrideNix.DesktopApp.Core.Extensibility
{
    /// <summary>
    /// Common base of the parts a plugin contributes (apis and controllers).
    /// </summary>
    public interface IApplicationComponent
    {
    }
}
