/*
 * Maps view-model types to view types, and navigates by creating the view mapped to a view model,
 * binding it to that view model and pushing it through the injected helper. RegisterViewModels
 * fills the map from an assembly's concrete IViewFor types. A view model's type must be registered
 * before it is pushed. Going back and reading the current page are passed straight to the helper.
 */
using MiteRia.NavigationService.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Controls;
using Util.MVVM.Interface;

namespace MiteRia.NavigationService
{
	public class NavigationService : INavigationService
	{
		private INavUtil _navUtil;

		/// <summary>
		/// Keys are exact view-model types, and Add throws on a duplicate, so registering one
		/// assembly twice throws.
		/// </summary>
		private readonly Dictionary<Type, Type> _viewModelViewDictionary = new Dictionary<Type, Type>();

		public NavigationService(INavUtil navUtil)
		{
			_navUtil = navUtil;
		}

		public void RegisterViewModels(Assembly asm)
		{
			var viewTypes = asm.GetTypes()
									.Where(dt => !dt.IsAbstract && dt.GetInterfaces().ToList().FirstOrDefault(x => x == typeof(IViewFor)) != null)
									.ToList();
			foreach (var viewType in viewTypes)
			{
				var viewForType = viewType.GetInterfaces().FirstOrDefault(ii => ii.IsGenericType && ii.GetGenericTypeDefinition() == typeof(IViewFor<>));
				var viewModelTypes = viewForType.GetGenericArguments();
				if (viewModelTypes.Length > 0) {
					Register(viewModelTypes[0], viewType);
				}
			}
		}

		public void Register(Type viewModelType, Type viewType)
		{
			_viewModelViewDictionary.Add(viewModelType, viewType);
		}

		public async Task PushDesktopPage(IViewModelBase viewModel)
		{
			var view = InstantiateView(viewModel);
			_navUtil.PushPage((Page)view, null);
		}

		public async Task PushMobilePage(IViewModelBase viewModel)
		{
			// do nothing
		}

		/// <summary>
		/// Always takes the desktop path.
		/// </summary>
		public async Task PushPage(IViewModelBase viewModel)
		{
			await PushDesktopPage(viewModel);
		}

		private IViewFor InstantiateView(IViewModelBase viewModel)
		{
			var viewModelType = viewModel.GetType();
			// Lookup uses the exact runtime type, so a subclass of a registered view model throws
			// KeyNotFoundException. The view type needs a parameterless constructor.
			var view = (IViewFor)Activator.CreateInstance(_viewModelViewDictionary[viewModelType]);
			// Only Page views get the view model as their DataContext.
			if (view is Page page)
			{
				page.DataContext = viewModel;
			}

			return view;
		}

		public void GoBack()
		{
			DesktopGoBack();
		}

		public object CurrentPage()
		{
			return _navUtil.CurrentPage();
		}

		public void MobileGoBack()
		{

		}

		public void DesktopGoBack()
		{
			_navUtil.GoBack();
		}
	}
}
