using UnityEngine;

namespace QuameVio.Windowing
{
	/// <summary>
	/// A view bound to a view model: assigning ViewModel redraws the whole view, and each property
	/// change the model reports is handed to RefreshProperty.
	/// </summary>
	public abstract class BaseView<T> : MonoBehaviour where T : class, IViewModel
	{
		private T m_viewModel;

		public T ViewModel
		{
			get { return m_viewModel; }
			set
			{
				if (m_viewModel != null)
				{
					m_viewModel.PropertyChanged -= RefreshProperty;
				}

				m_viewModel = value;

				if (m_viewModel != null)
				{
					m_viewModel.PropertyChanged += RefreshProperty;
					RefreshView();
				}
			}
		}

		protected abstract void RefreshView();

		protected abstract void RefreshProperty(string key);

		protected virtual void OnDestroy()
		{
			if (m_viewModel != null)
			{
				m_viewModel.PropertyChanged -= RefreshProperty;
			}
		}
	}
}
