/*
 * Base for view models. It keeps the translation model passed in as TM, raises PropertyChanged for
 * derived setters, and routes Dispose to the overridable OnDispose, which does nothing by default.
 */
using System;
using System.ComponentModel;
using MiteRia.Resources.Interface;
using Util.MVVM.Interface;

namespace Util.MVVM
{
	public abstract class ViewModelBase : IViewModelBase, INotifyPropertyChanged, IDisposable
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public ITranslationModel TM { get; }

		protected ViewModelBase(ITranslationModel translationModel)
		{
			TM = translationModel;
		}

		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public void Dispose()
		{
			OnDispose();
		}

		protected virtual void OnDispose()
		{
		}
	}
}
