/*
 * Base for controllers. Init marks the instance as Initialized, so an override must call base.Init
 * for the flag to be set.
 */
using PrideNix.DesktopApp.Core.Extensibility;
using PrideNix.DesktopApp.Core.Logging;
using System.ComponentModel.Composition;

namespace PrideNix.DesktopApp.Core.Controllers
{
    public abstract class ControllerBase : IController
    {
        protected ControllerBase()
        {

        }

        public bool Initialized { get; set; }

        public virtual void Init()
        {
            Initialized = true;
        }
    }
}
