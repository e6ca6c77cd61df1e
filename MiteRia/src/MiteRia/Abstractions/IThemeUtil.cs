/*
 * Prepares resources for a named theme, defaulting to "Dark", and lists the supported themes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MiteRia.Abstractions
{
    public interface IThemeUtil
    {
        Task PrepareThemeResources(string theme = "Dark");
        List<string> GetSupportedThemes();
    }
}
