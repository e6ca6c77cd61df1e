/*
 * Maps marker colour names to image asset paths and to ARGB hex strings, and exposes the fixed
 * list of selectable colour names.
 */
using System.Collections.Generic;

namespace MiteRia.Model
{
    public class ColorModel : AssetManager, Interface.IColorModel
    {

        /// <summary>
        /// The getter returns this same list instance, so a caller that modifies it changes it for
        /// every later reader.
        /// </summary>
        private List<string> _colorList = new List<string>() { "BGreen", "Black", "Blue", "Brown", "Gray", "Green", "LBlue", "Orange", "Pink", "Purple", "Red", "Yellow" };

        public ColorModel()
        {
        }

        public List<string> ColorList
        {
            get
            {
                return _colorList;
            }
        }

        private const string DEFAULT_PATH_PREFIX = "ms-appx:///MiteRia/Images/Markers/Markers/";

        /// <summary>
        /// Type "device" with name "blue" gives prefix + "Device/device-blue.png"; any type other
        /// than device or location ignores the name and returns the red location marker.
        /// </summary>
        public override string GetAssetPath(string asset_name, string asset_type, string path_prefix = DEFAULT_PATH_PREFIX)
        {
            switch (asset_type)
            {
                case "device":
                    return path_prefix + "Device/device-" + asset_name + ".png";
                case "location":
                    return path_prefix + "Location/location-" + asset_name + ".png";
            }
            return path_prefix + "Location/location-red.png";
        }

        public string GetHexValue(string color)
        {

            // Matching is case-sensitive on lower-case names, and red or any unknown name yields
            // opaque red. Values are #AARRGGBB with full alpha FF.
            switch (color)
            {
                case "black":
                    return "#FF000000";
                case "blue":
                    return "#FF0000FF";
                case "brown":
                    return "#FF713907";
                case "bgreen":
                    return "#FF39FF14";
                case "gray":
                    return "#FF808080";
                case "green":
                    return "#FF008000";
                case "lblue":
                    return "#FF97CCFF";
                case "orange":
                    return "#FFFFA500";
                case "pink":
                    return "#FFFF1493";
                case "purple":
                    return "#FF5F0971";
                case "yellow":
                    return "#FFFCCF34";
                case "red":
                default:
                    return "#FFFF0000";
            }
        }
    }
}
