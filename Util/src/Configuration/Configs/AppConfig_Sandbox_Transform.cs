/*
 * Supplies the sandbox settings to the AppConfigTransform base constructor as one verbatim loose
 * JSON-like literal with the same keys as the release transform.
 */
using System;
using Util.Configuration.Configs.Abstract;

namespace Util.Configuration.Configs
{
	public class AppConfig_Sandbox_Transform : AppConfigTransform
	{
		/// <summary>
		/// Among other values, this differs from release by turning Beta and Debug on, setting
		/// Mixpanel RegionPrefix to 'sb', and starting every AccessServer and XMPPLoginServerName
		/// value, Stacks included, with a hyphen.
		/// </summary>
		public AppConfig_Sandbox_Transform() :
			base(@"
			{
				Name: 'Sandbox Config',
				Beta: true,
				Debug: true,
				AccessServer: '-access.paging-sandbox.example/windows_api.php',
				PhoneAPIKey: 'YOUR_PHONE_API_KEY',
				TabletAPIKey: 'YOUR_TABLET_API_KEY',
				DesktopAPIKey:  'YOUR_DESKTOP_API_KEY',
				XMPPLoginServerName: '-push.paging-sandbox.example',
				XMPPPasswordPrefix: 'YOUR_XMPP_PASSWORD_PREFIX',
				TabletMapServiceToken: 'YOUR_BING_MAPS_KEY',
				BingMapsServer: 'dev.virtualearth.net',
				MixpanelServer: 'api.mixpanel.com',

				Stacks: {
					ES: { AccessServer: '-es-access.paging-sandbox.example/windows_api.php', XMPPLoginServerName: '-es-push.paging-sandbox.example' },
					EU: { AccessServer: '-eu-access.paging-sandbox.example/windows_api.php', XMPPLoginServerName: '-eu-push.paging-sandbox.example' }
				},

				Mixpanel: {
					RegionPrefix: 'sb',
					ServiceUser: 'YOUR_MIXPANEL_SANDBOX_SERVICE_USER',
					ServiceKey: 'YOUR_MIXPANEL_SANDBOX_SERVICE_KEY',
					ProjectId: 'YOUR_MIXPANEL_SANDBOX_PROJECT_ID'
				},

				DesktopVersion: {
					Id: 21,
					Version: '1.2.0',
					Url: 'http://wiki.paging-service.example/mediawiki-1.22.2/images/f/f1/Cyvatia_Installer_v1.2.0.msi',
					Released: 1461368476
				}
			}
		")
		{

		}
	}
}
