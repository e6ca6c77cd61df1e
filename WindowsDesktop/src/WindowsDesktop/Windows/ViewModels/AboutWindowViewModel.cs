/*
 * Supplies the About window with the assembly version and with license text read from a resource
 * embedded in a loaded assembly. The license is read once in the constructor and published through
 * change notification, while the version is recomputed on every read.
 */
using MiteRia.Resources.Interface;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Util.Configuration;
using Util.MVVM;
using WindowsDesktop.Windows.ViewModels.Interface;

namespace WindowsDesktop.Windows.ViewModels
{
    public class AboutWindowViewModel : ViewModelBase, IAboutWindowViewModel
    {
        public string License
        {
            get
            {
                return _license;
            }
            set
            {
                _license = value;
                OnPropertyChanged("License");
            }
        }

        public string Version
        {
            get
            {
                Version version = Assembly.GetExecutingAssembly().GetName().Version;
                return (bool)ConfigSettings.Instance["Beta"] ? "BETA - " + version.ToString() : version.ToString();
            }
        }

        private string _license = "";

        public AboutWindowViewModel(ITranslationModel translationModel) : base(translationModel)
        {
            // SingleOrDefault returns null when no loaded assembly has this name and throws when
            // more than one does; GetAssemblies lists only assemblies already loaded into the
            // domain.
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().SingleOrDefault(a => a.GetName().Name == "MiteRiaNet4");

            var names = assembly.GetManifestResourceNames();
            var path = "MiteRiaNet4.License.license.txt";

            using (Stream stream = assembly.GetManifestResourceStream(path))
            using (StreamReader reader = new StreamReader(stream))
            {
                License = reader.ReadToEnd();
            }
        }
    }

}
