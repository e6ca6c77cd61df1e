/*
 * An empty interface; implementing it adds no members to a class.
 */
namespace MiteRia.Model.Interface
{
    public interface IAssetModel
    {
    }
}
