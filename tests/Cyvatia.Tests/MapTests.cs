using System.Linq;
using System.Threading.Tasks;
using MiteRia.Data;
using MiteRia.Model.Interface;
using MiteRia.Notifications.Interface;
using SimpleInjector;
using WindowsDesktop.Controls.ViewModels;
using WindowsDesktop.Controls.ViewModels.Interface;
using Xunit;

namespace Cyvatia.Tests
{
	// The map's view model joined as the program does: markers of the agency's devices, the own position and the
	// locations of the stand-in inside the view; the keys' zoom and pan move the view.
	public class MapTests
	{
		private static async Task<IA91MapControlViewModel> Map()
		{
			Container program = await Models.Program();
			var map = new A91MapControlViewModel(program.GetInstance<ICyvatiaModel>(), program.GetInstance<IDeviceModel>(),
				program.GetInstance<IPositionModel>(), program.GetInstance<IDeviceSettingsModel>(), program.GetInstance<INotificationCenter>(),
				program.GetInstance<Util.Dispatcher.IDispatchHelper>(),
				new A91MapContextMenuControlViewModel(program.GetInstance<ICyvatiaModel>(), program.GetInstance<INotificationCenter>(),
					program.GetInstance<Util.Dispatcher.IDispatchHelper>(), program.GetInstance<MiteRia.Resources.Interface.ITranslationModel>()),
				program.GetInstance<MiteRia.Resources.Interface.ITranslationModel>());
			map.Agency = program.GetInstance<IAgencyModel>().GetAgency(1);
			map.Center = new CyvatiaCoordinate(45.5240f, -122.6750f, 0);
			await map.UpdateMarkers();
			return map;
		}

		[Fact]
		public async Task MarkersOfDevicesPositionAndLocationsInsideTheView()
		{
			using (var map = await Map())
			{
				Assert.Contains(map.DeviceMarkers, m => m.Device.Id == 102);
				Assert.NotNull(map.PositionMarker.Coordinate);
				Assert.Contains(map.LocationMarkers, m => m.MarkerLocation.Name == "Hydrant 1");
				Assert.DoesNotContain(map.LocationMarkers, m => m.MarkerLocation.Name == "Landing zone");
			}
		}

		[Fact]
		public async Task ZoomAndPanKeysMoveTheView()
		{
			using (var map = await Map())
			{
				var center = Models.Program().Result.GetInstance<INotificationCenter>();
				double zoom = map.ZoomLevel;
				center.UserIsZoomingMap("in");
				Assert.Equal(zoom + 1, map.ZoomLevel);
				float latitude = map.Center.Latitude, longitude = map.Center.Longitude;
				center.UserIsPanningMap("up");
				Assert.True(map.Center.Latitude > latitude);
				center.UserIsPanningMap("right");
				Assert.True(map.Center.Longitude > longitude);
			}
		}
	}
}
