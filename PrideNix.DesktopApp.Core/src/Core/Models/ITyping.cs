/*
 * Typing indicator record with ToFrom and Name strings.
 */
namespace PrideNix.DesktopApp.Core.Models
{
    public interface ITyping
    {
        string ToFrom { get; set; }
        string Name { get; set; }

    }
}
