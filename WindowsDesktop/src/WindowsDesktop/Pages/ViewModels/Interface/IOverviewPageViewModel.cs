/*
 * Contract for a view model with a synchronous Initialize step and an asynchronous callback that
 * receives status data as a JSON object.
 */
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Util.MVVM.Interface;

namespace WindowsDesktop.Pages.ViewModels.Interface
{
	public interface IOverviewPageViewModel : IViewModelBase
	{
        void Initialize();
        Task LoadStatusCallback(JObject data);
    }
}
