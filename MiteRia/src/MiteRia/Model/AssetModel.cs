/*
 * Implements the asset model interface with no state or behaviour of its own.
 */
namespace MiteRia.Model
{
    public class AssetModel : Interface.IAssetModel
    {
        public AssetModel()
        {
        }
    }
}
