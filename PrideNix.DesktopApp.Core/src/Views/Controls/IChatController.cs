/*
 * Asynchronously maps a communication id string to a person id string.
 */
using PrideNix.DesktopApp.Core.Models;
using System.Threading.Tasks;

namespace PrideNix.DesktopApp.Views.Controls
{
    public interface IChatController
    {
        Task<string> GetPersonIdFromCommunicationId(string commId);
    }
}
