/*
 * Resolves an image file under the Images folder next to the application, preferring a
 * market-specific copy.
 */
using System;
using System.IO;

using PrideNix.DesktopApp.Core;


namespace PrideNix.DesktopApp.Core.Local {
    public class Images {
        public static string BuildImagePath(string file = null, string market = null ) {
            var currentDirectory = AppDomain.CurrentDomain.BaseDirectory;

            // Example: file "logo.png" with market "uk" tries Images/uk/logo.png, then
            // Images/logo.png, then returns Images/Bg1.jpg without checking that it exists.
            if ( file != null && market != null ) {
                var path = Path.Combine( Path.Combine( currentDirectory, "Images/" + market ), file );
                if ( File.Exists( path ) ) {
                    return path;
                }
            }

            if ( file != null ) {
                var path = Path.Combine( currentDirectory, "Images/" + file );
                if ( File.Exists( path ) ) {
                    return path;
                }
            }

            return Path.Combine( currentDirectory, "Images/Bg1.jpg" );
        }
    }
}
