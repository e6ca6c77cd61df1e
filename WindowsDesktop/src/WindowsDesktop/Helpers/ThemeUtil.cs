/*
 * Maps theme display names to XAML file names. PrepareThemeResources loads the chosen file, and
 * GetSupportedThemes returns the names it accepts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using MiteRia.Abstractions;

namespace WindowsDesktop.Helpers
{
    // Swaps the theme dictionary (Themes/<file>.xaml) that App.xaml merges first.
    public class ThemeUtil : IThemeUtil
    {
        private static readonly Dictionary<string, string> _themes = new Dictionary<string, string>
        {
            { "Cyvatia (Default)", "Default" },
            { "Dark", "Dark" }
        };

        public Task PrepareThemeResources(string theme = "Dark")
        {
            // A null or unknown name loads Default. For example, "Dark" loads Dark.xaml and
            // "Light" loads Default.xaml.
            string file = theme != null && _themes.ContainsKey(theme) ? _themes[theme] : "Default";
            ResourceDictionary dictionary = new ResourceDictionary
            {
                Source = new Uri("pack://application:,,,/WindowsDesktop;component/src/WindowsDesktop/Themes/" + file + ".xaml")
            };
            // The application needs at least one merged dictionary. Only index 0 is replaced, so
            // the others stay as they are.
            Application.Current.Resources.MergedDictionaries[0] = dictionary;
            // The work is done synchronously, and an already completed task is returned.
            return Task.CompletedTask;
        }

        public List<string> GetSupportedThemes()
        {
            return _themes.Keys.ToList();
        }
    }
}
