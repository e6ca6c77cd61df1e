/*
 * Supplies QA settings as one literal text block passed to the AppConfigTransform base
 * constructor; the class adds no members, so its effect depends wholly on how the base reads that
 * text.
 */
using System;
using Util.Configuration.Configs.Abstract;


namespace Util.Configuration.Configs {
    /// <summary>
    /// Each instance carries the same fixed values, since the only constructor takes no arguments.
    /// </summary>
    public class AppConfig_QA_Transform : AppConfigTransform {

        /// <summary>
        /// The text uses single quotes and unquoted keys, which strict JSON parsing would reject;
        /// Stacks holds ES and EU entries that set only AccessServer and XMPPLoginServerName.
        /// </summary>
        public AppConfig_QA_Transform() : base(@"
			{
				Name: 'QA Config',
				Beta: true,
				Debug:  false,
				AccessServer: 'https://qa-access.dispatch.example/windows_api.php',
				PhoneAPIKey: 'YOUR_PHONE_API_KEY',
				TabletAPIKey: 'YOUR_TABLET_API_KEY',
				DesktopAPIKey:  'YOUR_DESKTOP_API_KEY',
				XMPPLoginServerName: 'qa-push.dispatch.example',
				XMPPConferenceServerName: 'conference.qa-push.dispatch.example',
				XMPPPasswordPrefix: 'YOUR_XMPP_PASSWORD_PREFIX',
				TabletMapServiceToken: 'YOUR_BING_MAPS_KEY',
				BingMapsServer: 'dev.virtualearth.net',
				MixpanelServer: 'api.mixpanel.com',

				Stacks: {
					ES: { AccessServer: 'https://qa-es-access.dispatch.example/windows_api.php', XMPPLoginServerName: 'qa-es-push.dispatch.example' },
					EU: { AccessServer: 'https://qa-eu-access.dispatch.example/windows_api.php', XMPPLoginServerName: 'qa-eu-push.dispatch.example' }
				},

				DesktopVersion: {
					Id: 21,
					Version: '1.2.0',
					Url: 'http://wiki.dispatch.example/mediawiki-1.22.2/images/f/f1/Dispatch_Installer_v1.2.0.msi',
					Released: 1461368476
				}
			}
		") { 
        }
    }
    
}
