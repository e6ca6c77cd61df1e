using System.Threading.Tasks;
using Cyvatia.Controls.ViewModels;
using MiteRia.Data;
using MiteRia.MathHelpers;
using MiteRia.Model.Interface;
using MiteRia.Notifications.Interface;
using MiteRia.Resources.Interface;
using SimpleInjector;
using Util.Dispatcher;
using WindowsDesktop.Controls.ViewModels;
using Xunit;

namespace Cyvatia.Tests
{
	// The map's view model and the sidebar of its markers, joined as the program does. Its marker view models have
	// WPF-typed members and do not load under Mono, so the view is placed where the stand-in has no locations.
	public class MapTests
	{
		[Fact]
		public async Task ZoomAndPanKeysMoveTheView()
		{
			Container program = await Models.Program();
			var center = program.GetInstance<INotificationCenter>();
			var translations = program.GetInstance<ITranslationModel>();
			var contextMenu = new A91MapContextMenuControlViewModel(program.GetInstance<ICyvatiaModel>(), center, program.GetInstance<IDispatchHelper>(), translations);
			using (var map = new A91MapControlViewModel(program.GetInstance<ICyvatiaModel>(), program.GetInstance<IDeviceModel>(), program.GetInstance<IPositionModel>(),
				program.GetInstance<IDeviceSettingsModel>(), center, program.GetInstance<IDispatchHelper>(), contextMenu, translations))
			{
				// "Create marker" from another map's context menu: this map has no coordinate yet and opens nothing.
				center.CreateNewLocation();
				// Zooming in by one level halves the meters per pixel.
				map.Center = new CyvatiaCoordinate(10f, 10f, 0);
				double zoom = map.ZoomLevel, metersPerPixel = map.MetersPerPixel;
				center.UserIsZoomingMap("in");
				Assert.Equal(zoom + 1, map.ZoomLevel);
				Assert.Equal(metersPerPixel / 2, map.MetersPerPixel, 6);

				// Panning up raises the latitude and panning left lowers the longitude.
				center.UserIsPanningMap("up");
				Assert.True(map.Center.Latitude > 10f);
				center.UserIsPanningMap("left");
				Assert.True(map.Center.Longitude < 10f);
			}
		}

		[Fact]
		public async Task PhotoChosenInTheSidebarsResourcesOpensOnThePage()
		{
			Container program = await Models.Program();
			var sidebar = new RightSidebarControlViewModel(program.GetInstance<ITranslationModel>());
			A91EventArgs opened = null;
			sidebar.ResourceSelected = (s, e) => opened = e;
			var photo = new Resource { Extension = "JPG", Title = "Hydrant" };
			// The handler gets the same resource instance that was chosen.
			sidebar.ResourceDetails.ResourceSelectedCommand.Execute(photo);
			Assert.Same(photo, opened?.Resource);
		}

		[Fact]
		public void EndPointWrapsAcrossTheAntimeridian()
		{
			// 100 miles east along the equator from 179.9 E ends 1.45 degrees past the antimeridian.
			Assert.Equal(-178.65, CoordinateMath.EndPoint(0, 179.9, 90, 100).Item2, 2);
			// The mirror case: heading west from 179.9 W wraps to 178.65 E.
			Assert.Equal(178.65, CoordinateMath.EndPoint(0, -179.9, 270, 100).Item2, 2);
		}
	}
}
