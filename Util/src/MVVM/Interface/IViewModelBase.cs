/*
 * Marker interface with no members, implemented by ViewModelBase.
 */
namespace Util.MVVM.Interface
{
	public interface IViewModelBase
	{
	}
}
