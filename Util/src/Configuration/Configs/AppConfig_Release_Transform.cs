/*
 * Supplies the release settings to the AppConfigTransform base constructor as one verbatim literal
 * in a loose JSON-like form, with unquoted keys and single-quoted strings; the class adds no logic
 * of its own.
 */
using System;
using Util.Configuration.Configs.Abstract;

namespace Util.Configuration.Configs
{
	public class AppConfig_Release_Transform : AppConfigTransform
	{
		/// <summary>
		/// Beta and Debug are off and Mixpanel RegionPrefix is empty here; Stacks gives ES and EU
		/// entries that carry only the AccessServer and XMPPLoginServerName keys also set at top
		/// level.
		/// </summary>
		public AppConfig_Release_Transform() :
			base(@"
			{
				Name: 'Release Config',
				Beta: false,
				Debug:  false,
				AccessServer: 'access.paging-service.example/interface/windows_api.php',
				PhoneAPIKey: 'YOUR_PHONE_API_KEY',
				TabletAPIKey: 'YOUR_TABLET_API_KEY',
				DesktopAPIKey:  'YOUR_DESKTOP_API_KEY',
				XMPPLoginServerName: 'push.paging-service.example',
				XMPPPasswordPrefix: 'YOUR_XMPP_PASSWORD_PREFIX',
				TabletMapServiceToken: 'YOUR_BING_MAPS_KEY',
				BingMapsServer: 'dev.virtualearth.net',
				MixpanelServer: 'api.mixpanel.com',

				Stacks: {
					ES: { AccessServer: 'es-access.paging-service.example/interface/windows_api.php', XMPPLoginServerName: 'es-push.paging-service.example' },
					EU: { AccessServer: 'eu-access.paging-service.example/interface/windows_api.php', XMPPLoginServerName: 'eu-push.paging-service.example' }
				},

				Mixpanel: {
					RegionPrefix: '',
					ServiceUser: 'YOUR_MIXPANEL_SERVICE_USER',
					ServiceKey: 'YOUR_MIXPANEL_SERVICE_KEY',
					ProjectId: 'YOUR_MIXPANEL_PROJECT_ID'
				},

				DesktopVersion: {
					Id: 94,
					Version: '1.12.0.0',
					Url: 'http://wiki.paging-service.example/mediawiki-1.22.2/images/f/f1/Cyvatia_Installer_Release_v1.12.0.0.msi',
					Released: 1773335500
				}
			}
		")
		{

		}
	}
}
