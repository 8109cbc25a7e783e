using PrideNix.DesktopApp.Core.Extensibility;
using System.ComponentModel.Composition;

namespace PrideNix.DesktopApp.Core.Controllers
{
    /// <summary>
    /// Represents a controller on the MVC pattern for the OLS desktop app
    /// </summary>
    public interface IController : IApplicationComponent
    {
        /// <summary>
        /// Set by the implementation once Init has completed.
        /// </summary>
        bool Initialized { get; set; }
        void Init();
    }
}
