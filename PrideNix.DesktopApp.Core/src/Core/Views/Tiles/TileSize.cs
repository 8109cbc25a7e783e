/*
 * Two tile sizes, Small and Big; Small is the default, value zero.
 */
namespace PrideNix.DesktopApp.Core.Views.Tiles
{
    public enum TileSize
    {
        Small,
        Big
    }
}
