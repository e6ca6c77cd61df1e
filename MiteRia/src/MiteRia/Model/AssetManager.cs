/*
 * Declares how an asset name and type resolve to a path under a prefix.
 */
namespace MiteRia.Model
{
    public abstract class AssetManager
    {
        public abstract string GetAssetPath(string asset_name, string asset_type, string url_prefix);
    }
}
