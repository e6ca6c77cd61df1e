/*
 * Holds the string keys for stored values as public static fields on a class that otherwise has no
 * state. Callers refer to a value by field name, so a key string is written in one place only. All
 * values here are distinct, which keeps any two settings from landing on the same entry.
 */
namespace MiteRia.Access.Enum
{
    public class STORAGE_KEYS
    {
        /// <summary>
        /// The constructor does nothing, and instances carry no data, so every key is read through
        /// the type itself.
        /// </summary>
        public STORAGE_KEYS() { }
        /// <summary>
        /// String keys compare exactly and the values mix styles (underscores, camel case), so
        /// reuse the field instead of retyping its value. Changing a value means entries written
        /// under the old string are no longer found through it.
        /// </summary>
        public static string DEVICE_CODE = "devicecode";
        public static string CLIENT_VERSION = "clientversion";
        public static string GCM_TOKEN = "gcmToken";
        public static string CONNECTION_STATUS = "connection";
        public static string MEASUREMENT_SYSTEM = "measurement";
        public static string ALERT_DURATION = "alertduration";
        public static string MARKER_DENSITY = "markerdensity";
        public static string THEME = "theme";
        public static string USE_DEFAULT_COORDINATES = "use_default_coordinate";
        public static string DEFAULT_COORDINATE = "default_coordinate";
        public static string AUTOMATIC_ROUTING = "automatic_routing";
        public static string SCREEN_AWAKE = "screenawake";
        public static string GPS_ACTIVE = "gpsactive";
        public static string MARKER_SIZE = "markersize";
        public static string AUTO_BRIGHTNESS = "autolight";
        public static string DEBUG_MODE = "debugmode";
        public static string MAP_STYLE = "mapstyle";
        public static string MAP_ROUTING_MODE = "maproutingmode";
        public static string AVL_REPORTING_ADDRESS = "avlreportingaddress";
        public static string AVL_REPORTING_PORT = "avlreportingport";
        public static string AVL_REPORTING_ENABLED = "avlreportingenabled";
        public static string GPS_SCAN_ENABLED = "gpsscanenabled";
        public static string GPS_COM_PORT = "gpscomport";
        public static string GPS_BAUD_RATE = "gpsbaudrate";
        public static string RESPONSES_EXPANDED = "responsesexpanded";
        public static string CHAT_LAST_READ_DATES = "chatlastreaddates";
        /// <summary>
        /// Unlike the other values, this one ends in an underscore, so it is a prefix and not a
        /// complete key on its own.
        /// </summary>
        public static string CHAT_NOTIFICATION_SOUND_PREFIX = "chatnotificationsound_";
        public static string CONTINUOUS_REPAGE = "continuousrepage";
        public static string CRADLEPOINT_GPS_ENABLED = "cradlepointgpsenabled";
        public static string CRADLEPOINT_GPS_PORT = "cradlepointgpsport";
        public static string CRADLEPOINT_GPS_URL = "cradlepointurl";
        public static string USER_ID = "userid";
        public static string USER_UUID = "user_uuid";
        public static string HARDWARE_ID = "hardware_id";
        public static string AUTH_TOKEN = "auth_token";
        public static string USER_EMAIL = "user_email";
        public static string ENDPOINT_PREFIX = "endpoint_prefix";
        public static string NAPSG_ICONS_ENABLED = "napsg_icons_enabled";
    }
}
