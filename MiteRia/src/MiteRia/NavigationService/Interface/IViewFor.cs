/*
 * Empty marker interfaces; the generic form also counts as the non-generic one.
 */
namespace MiteRia.NavigationService.Interface
{
    public interface IViewFor
    {
    }

    public interface IViewFor<TViewModel> : IViewFor
    {
    }
}
