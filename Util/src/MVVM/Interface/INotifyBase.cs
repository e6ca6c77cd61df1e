/*
 * Edit-session contract with begin, cancel and end calls, an edit-mode flag and edited property
 * names.
 */
using System.Collections.Generic;

namespace Util.MVVM.Interface
{
	public interface INotifyBase
	{
		bool InEditMode { get; }

		List<string> EditedProperties { get; }

		void BeginEdit();

		void CancelEdit();

		void EndEdit();

		bool ContainsEdits();
	}
}
