/*
 * Declares only an asset path builder, with the same signature as IColorModel.GetAssetPath.
 */
using MiteRia.Model;
using Util.MVVM.Interface;

namespace MiteRia.Model.Interface
{
    public interface IIconModel
    {
        string GetAssetPath(string asset_name, string asset_type, string url_prefix);
    }
}
