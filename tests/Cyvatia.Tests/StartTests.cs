/*
 * Drives the first-run pages against a fresh container for each test. xUnit builds a new
 * StartTests for every test, so _pc and _mainWindow start empty and nothing one test stores
 * reaches another. Each test sets the page's fields and executes its command, which returns
 * nothing to await. It then polls through Answered and checks the navigation count, the page's
 * message and what was written to the device settings.
 */
using System;
using System.Threading.Tasks;
using MiteRia.Model.Interface;
using MiteRia.NavigationService.Interface;
using MiteRia.Resources.Interface;
using SimpleInjector;
using WindowsDesktop.Pages.ViewModels;
using Xunit;

namespace Cyvatia.Tests
{
	// The first pages of the program on a PC that has no device code yet (a container of its own): the device code or
	// the e-mail login is stored and registered against the stand-in, and a refusal shows the stand-in's message.
	public class StartTests
	{
		private readonly Container _pc = Models.Peer("");
		private readonly Stubs.MainWindowViewModel _mainWindow = new Stubs.MainWindowViewModel();

		private IDeviceSettingsModel Settings => _pc.GetInstance<IDeviceSettingsModel>();

		private FirstOpenedPageViewModel FirstOpenedPage()
		{
			// Both pages share the one main window stub, whose Navigations count tells the tests
			// whether the page moved on.
			return new FirstOpenedPageViewModel(Settings, _pc.GetInstance<ICyvatiaModel>(), _pc.GetInstance<INavigationService>(),
				_mainWindow, _pc.GetInstance<ITranslationModel>());
		}

		private UCLoginPageViewModel LoginPage()
		{
			return new UCLoginPageViewModel(Settings, _pc.GetInstance<ICyvatiaModel>(), _pc.GetInstance<INavigationService>(),
				_mainWindow, _pc.GetInstance<ITranslationModel>());
		}

		// Waits until the page either went on to the overview or shows a message; fails after 10 s.
		private async Task Answered(Func<string> errorMessage)
		{
			var end = DateTime.UtcNow.AddSeconds(10);
			// Either a navigation or a non-empty message ends the wait. The check runs every 50
			// ms, and the assert fails the test once 10 s have passed.
			while (_mainWindow.Navigations == 0 && string.IsNullOrEmpty(errorMessage()))
			{
				Assert.True(DateTime.UtcNow < end, "The page got no answer");
				await Task.Delay(50);
			}
		}

		[Fact]
		public async Task DeviceCodeIsStoredRegisteredAndLeadsToTheOverview()
		{
			var page = FirstOpenedPage();
			// The surrounding spaces are deliberate: the code must be stored trimmed.
			page.DeviceCode = " 103-mn56pq ";
			page.RegisterCommand.Execute(null);
			await Answered(() => page.ErrorMessage);

			Assert.Equal("", page.ErrorMessage);
			Assert.Equal(1, _mainWindow.Navigations);
			Assert.Equal("103-mn56pq", Settings.GetDeviceCode());
			Assert.False(string.IsNullOrEmpty(Settings.GetUserId()));
		}

		[Fact]
		public async Task WrongDeviceCodeIsRefusedWithTheMessage()
		{
			var page = FirstOpenedPage();
			page.DeviceCode = "103-wrong1";
			page.RegisterCommand.Execute(null);
			await Answered(() => page.ErrorMessage);

			Assert.Equal("Invalid device code", page.ErrorMessage);
			Assert.Equal(0, _mainWindow.Navigations);
		}

		[Fact]
		public async Task LoginStoresTheUserAndTheDeviceCodeAndRegisters()
		{
			var page = LoginPage();
			page.Email = "chief@northcounty.example";
			page.Password = "Station1!";
			page.LoginButtonSubmitCommand.Execute(null);
			await Answered(() => page.ErrorMessage);

			Assert.Equal("", page.ErrorMessage);
			Assert.Equal(1, _mainWindow.Navigations);
			// The page was given only an e-mail and a password, so device code 102, user 501 and
			// the auth token all come from the server's login answer.
			Assert.Equal(Models.Code102, Settings.GetDeviceCode());
			Assert.Equal("501", Settings.GetUserUUID());
			Assert.Equal("chief@northcounty.example", Settings.GetUserEmail());
			Assert.False(string.IsNullOrEmpty(Settings.GetUserAuthtoken()));
			Assert.False(string.IsNullOrEmpty(Settings.GetUserId()));
		}

		[Fact]
		public async Task WrongPasswordIsRefusedWithTheMessage()
		{
			var page = LoginPage();
			page.Email = "chief@northcounty.example";
			page.Password = "wrong";
			page.LoginButtonSubmitCommand.Execute(null);
			await Answered(() => page.ErrorMessage);

			Assert.Equal("Invalid e-mail or password", page.ErrorMessage);
			Assert.Equal(0, _mainWindow.Navigations);
			// A refused login writes no device code.
			Assert.True(string.IsNullOrEmpty(Settings.GetDeviceCode()));
		}
	}
}
