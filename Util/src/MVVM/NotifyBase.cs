/*
 * Adds change notification and IEditableObject editing to a model, using a reflection snapshot.
 * BeginEdit records the values of T's public, readable, writable, non-indexed instance properties.
 * While editing, OnPropertyChanged collects the name of each changed property. CancelEdit writes
 * back only the values that differ from the snapshot. EndEdit drops the snapshot but keeps
 * EditedProperties, so ContainsEdits still reports the edits afterwards.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Util.MVVM.Interface;

namespace Util.MVVM
{
	public abstract class NotifyBase<T> : INotifyBase, INotifyPropertyChanged, IEditableObject
	{
		private Dictionary<PropertyInfo, object> _snapshot;

		public event PropertyChangedEventHandler PropertyChanged;

		[JsonIgnore]
		public bool InEditMode { get { return _snapshot != null; } }

		[JsonIgnore]
		public List<string> EditedProperties { get; } = new List<string>();

		protected virtual void OnPropertyChanged(string propertyName)
		{
			if (InEditMode && !EditedProperties.Contains(propertyName))
				EditedProperties.Add(propertyName);
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private static IEnumerable<PropertyInfo> EditableProperties()
		{
			return typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0);
		}

		public void BeginEdit()
		{
			if (InEditMode)
				return;
			EditedProperties.Clear();
			_snapshot = EditableProperties().ToDictionary(p => p, p => p.GetValue(this));
		}

		public void CancelEdit()
		{
			if (!InEditMode)
				return;
			var snapshot = _snapshot;
			// The snapshot is cleared before restoring, so the setters' own change notifications
			// are not recorded again as edits.
			_snapshot = null;
			foreach (var entry in snapshot)
			{
				if (!Equals(entry.Key.GetValue(this), entry.Value))
					entry.Key.SetValue(this, entry.Value);
			}
			EditedProperties.Clear();
		}

		public void EndEdit()
		{
			_snapshot = null;
		}

		public bool ContainsEdits()
		{
			return EditedProperties.Count > 0;
		}
	}
}
