/*
 * Controller exported as an IController named ViewController. On composition it receives exported
 * controllers lazily, so none is created until its Value is read.
 */
using System.ComponentModel.Composition;
using PrideNix.DesktopApp.Core.Extensibility;
using PrideNix.DesktopApp.Core.Models;
using System;
using PrideNix.DesktopApp.Core.Logging;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PrideNix.DesktopApp.Core.Controllers
{
    [ExportApplicationComponent(typeof(IController), "ViewController", "Controller")]
    public class ViewController : ControllerBase
    {
        [ImportMany]
        private IEnumerable<Lazy<IController, IComponentDefinition>> controllers;

        protected ViewController() : base()
        {
        }

        public override void Init()
        {
            base.Init();
        }
    }
}
