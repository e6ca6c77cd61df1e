/*
 * Contract for the personnel page, which exposes an assignment list child view model.
 */
using MiteRia.ViewModels.Controls.Interface;
using Util.MVVM.Interface;

namespace WindowsDesktop.Pages.ViewModels.Interface
{
	public interface IPersonnelPageViewModel : IViewModelBase
	{
        IAssignmentListControlViewModel assignlistvm { get; set; }
    }
}
