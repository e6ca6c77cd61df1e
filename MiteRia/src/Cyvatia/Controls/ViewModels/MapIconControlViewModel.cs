/*
 * Provides the map icon control's view model, which adds nothing to ViewModelBase beyond passing
 * the translation model to the base constructor.
 */
using MiteRia.Data;
using MiteRia.Model.Interface;
using MiteRia.Notifications.Interface;
using MiteRia.ViewModels.Controls.Interface;
using Util.MVVM;
using MiteRia.Device;
using MiteRia.Resources.Interface;
using Util.Extensions;

namespace Cyvatia.Controls.ViewModels
{
    public class MapIconControlViewModel : ViewModelBase, IMapIconControlViewModel
    {
        public MapIconControlViewModel(ITranslationModel translationModel) : base(translationModel)
        {
        }
    }
}
