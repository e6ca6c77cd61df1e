/*
 * Declares pushing a page with an explicit view type, going back, and reading the current page as
 * an object.
 */
using System;

namespace MiteRia.NavigationService.Interface
{
    public interface INavUtil
    {
        void PushPage(object page, Type viewType);
        void GoBack();
        object CurrentPage();
    }
}
