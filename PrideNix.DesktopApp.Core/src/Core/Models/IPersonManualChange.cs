/*
 * Manual change to a person: person id, a change summary, and first and last name.
 */
namespace PrideNix.DesktopApp.Core.Models
{
    public interface IPersonManualChange
    {   
        string PersonId { get; set; }
        string ChangeSummary { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }

    }
}
