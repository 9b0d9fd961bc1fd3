/*
 * Converts colours to and from the hexadecimal ARGB text used in query strings, so that a colour
 * survives the round trip through a URL.
 */
using System;
using System.Drawing;
using System.Globalization;

namespace Dorririo.SharePoint.ImageSliderUP.Handler
{
    public static class SLExtensions
    {
        public static string ToXmlString(this Color color)
        {
            return color.ToArgb().ToString("X");
        }

        public static Color ToColor(this string xmlColor)
        {
            Color clr = Color.Empty;
            if (String.IsNullOrEmpty(xmlColor)) return clr;
            try
            {
                // HexNumber parsing maps eight digits above int range onto negative values, so
                // "FFFFFFFF" comes back as -1, which is opaque white; unparsable text leaves
                // Color.Empty.
                clr = Color.FromArgb(int.Parse(xmlColor, NumberStyles.HexNumber));
            }
            catch { }
            
            return clr;
        }
    }
}
