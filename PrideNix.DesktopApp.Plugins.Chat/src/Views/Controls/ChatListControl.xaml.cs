using PrideNix.DesktopApp.Plugins.Chat.Views.ViewModels;
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PrideNix.DesktopApp.Views.Controls
{
    /// <summary>
    /// Empty placeholder types.
    /// </summary>
    internal class Bitmap
    {

    }
    public class ImageFormat
    {

    }
}
