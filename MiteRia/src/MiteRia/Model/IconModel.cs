namespace MiteRia.Model
{
    // Icons are whole file names ("icon-cyvatia.png", a unit icon + ".png", "pin-accessory.png") kept beside
    // the colour markers of ColorModel: <prefix>Markers/Markers/Device/ and <prefix>Markers/Markers/Location/.
    public class IconModel : AssetManager, Interface.IIconModel
    {
        private const string DEFAULT_PATH_PREFIX = "pack://application:,,,/MiteRiaNet4;component/Images/";
        private const string DEFAULT_ICON = "icon-cyvatia.png";

        public IconModel()
        {
        }

        public override string GetAssetPath(string asset_name, string asset_type, string path_prefix = DEFAULT_PATH_PREFIX)
        {
            // A null or empty name falls back to the default icon, so a unit with no icon still
            // gets a device marker.
            if (string.IsNullOrEmpty(asset_name))
            {
                asset_name = DEFAULT_ICON;
            }
            // Some units carry the entire path instead of a file name.
            if (asset_name.Contains("://"))
            {
                return asset_name;
            }
            // Any type other than "location", null included, goes under Device/. For example,
            // ("pin-accessory.png", "location") gives the prefix +
            // "Markers/Markers/Location/pin-accessory.png".
            switch (asset_type)
            {
                case "location":
                    return path_prefix + "Markers/Markers/Location/" + asset_name;
                case "device":
                default:
                    return path_prefix + "Markers/Markers/Device/" + asset_name;
            }
        }
    }
}
