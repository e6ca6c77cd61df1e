/*
 * Feeds GPS fixes into the shared position state of PositionModelBase. The first time
 * CheckLocationCallback runs, it builds a GPS configuration from device settings and subscribes to
 * the receiver's log and coordinate events. After that, each fix replaces the base coordinate,
 * marks the position as known and posts an update, unless default coordinates are in use.
 */
using GpsReceiver;
using GpsReceiver.Data;
using MiteRia.Data;
using MiteRia.Model.Abstractions;
using MiteRia.Model.Interface;
using Util.Logger;

namespace MiteRia.Model
{
    public class PositionModel : PositionModelBase
    {
        private readonly IDeviceSettingsModel _deviceSettingsModel;
        private GpsReceiver.GpsReceiver _gpsReceiver;

        public PositionModel(ICyvatiaModel cyvatiaModel, IDeviceSettingsModel deviceSettingsModel) : base(cyvatiaModel)
        {
            _deviceSettingsModel = deviceSettingsModel;
        }

        public override void CheckLocationCallback(object sender = null, object e = null)
        {
            // Once a receiver exists, later calls do nothing. Settings changed afterwards are
            // therefore not applied, and the handlers are attached only once.
            if (_gpsReceiver != null)
                return;

            GpsConfig gpsConfig = new GpsConfig()
            {
                AutoScan = _deviceSettingsModel.SelectGpsScanEnabled(),
                BaudRate = _deviceSettingsModel.SelectGpsBaudRate(),
                ComPort = _deviceSettingsModel.SelectGpsComPort(),
                CradlePointEnabled = _deviceSettingsModel.SelectCradlePointGpsEnabled(),
                CradlePointPort = _deviceSettingsModel.SelectCradlePointGpsPort(),
                CradlePointURL = _deviceSettingsModel.SelectCradlePointUrl()
            };

            _gpsReceiver = GpsReceiver.GpsReceiver.GetInstance(gpsConfig);
            _gpsReceiver.LogMessageEvent += (s, args) => A91Logger.WriteLine(args.Message, LogMessageOrigin.Gps);
            _gpsReceiver.GpsCoordinateChanged += HandleGpsCoordinateChanged;
        }

        private void HandleGpsCoordinateChanged(object sender, GpsReceiverEventArgs e)
        {
            if (_usingDefaultCoordinates)
                return;

            // Latitude, longitude and accuracy are narrowed to float. The coordinate and the known
            // flag are set before posting, so the update sees the new fix.
            _coordinate = new CyvatiaCoordinate((float)e.Latitude, (float)e.Longitude, (float)e.Accuracy);
            _knownPosition = true;
            PostCoordinateUpdate();
        }
    }
}
