/*
 * Contract that lets the desktop application release its mutex.
 */
using System.ComponentModel.Composition;

namespace PrideNix.DesktopApp.Core.Utils
{
    public interface IDesktopApp
    {   
        void ReleaseMutex();
    }
}
