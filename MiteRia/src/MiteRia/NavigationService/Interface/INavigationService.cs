/*
 * Declares how view model types map to view types, registered one pair at a time or by scanning an
 * assembly. It also declares pushing a page for a view model, with separate desktop and mobile
 * variants of push and back.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Util.MVVM.Interface;

namespace MiteRia.NavigationService.Interface
{
    public interface INavigationService
    {
        void RegisterViewModels(Assembly assembly);
        void Register(Type viewModelType, Type viewType);
        Task PushDesktopPage(IViewModelBase viewModel);
        Task PushMobilePage(IViewModelBase viewModel);
        Task PushPage(IViewModelBase viewModel);
        object CurrentPage();
        void GoBack();
        void MobileGoBack();
        void DesktopGoBack();
    }
}
