// Stand-in for the WPF main window's navigation (WindowsDesktop), for runs without WPF:
// it keeps the pages pushed onto it as a stack.
using System;
using System.Collections.Generic;
using MiteRia.NavigationService.Interface;

namespace Stubs
{
	public class NavUtil : INavUtil
	{
		private readonly Stack<object> _pages = new Stack<object>();

		public void PushPage(object page, Type viewType)
		{
			_pages.Push(page);
		}

		public void GoBack()
		{
			if (_pages.Count > 1)
				_pages.Pop();
		}

		public object CurrentPage()
		{
			return _pages.Count > 0 ? _pages.Peek() : null;
		}
	}
}
