/*
 * Builds FontFamily objects from font files embedded in the application package; the family name
 * after "#" comes from SharedData.FONT, so SharedData.Init must have run first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace winBundle.Core
{
    public static class FontHelper
    {
        public static FontFamily GetRegularFontFamily()
        {
            return new FontFamily(new Uri("pack://application:,,,"), "./resources/fonts/regular.ttf#" + SharedData.FONT);
        }

        public static FontFamily GetMediumFontFamily()
        {
            return new FontFamily(new Uri("pack://application:,,,"), "./resources/fonts/medium.ttf#" + SharedData.FONT);
        }
    }
}
