/*
 * Holds the persisted app state: agencies, devices and string settings. The converters let
 * Newtonsoft.Json rebuild the interface-typed collections as concrete Agency and Device objects.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MiteRia.Data.Interface;
using Util.JSON;
using Newtonsoft.Json;

namespace MiteRia.Data {
	public class CyvatiaStorage {

		[JsonConverter(typeof(ObservableCollectionTypeConverter<IAgency, Agency>))]
		public ObservableCollection<IAgency> Agencies { get; set; }
		[JsonConverter(typeof(ObservableCollectionTypeConverter<IDevice, Device>))]
		public ObservableCollection<IDevice> Devices { get; set; }
		public Dictionary<string, string> Settings { get; set; }
	}
}
