/*
 * Copies this control's IsVisible into the CellDataViewModel's ControlVisible. It does this on
 * visibility changes and on DataContext changes, so a newly attached model receives the current
 * state at once.
 */
using System.Windows;
using System.Windows.Controls;
using TeldaVan.Core.GridView;

namespace TeldaVan.CellData
{
	/// <summary>
	/// Interaction logic for CellDataControl.xaml
	/// </summary>
	public partial class CellDataControl : UserControl
	{
		public CellDataControl()
		{
			InitializeComponent();

			IsVisibleChanged += CellDataControl_IsVisibleChanged;
			DataContextChanged+=CellDataControl_DataContextChanged;
		}

		void CellDataControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			UpdateModelVisibility();
		}

		public CellDataViewModel Model
		{
			get
			{
				// A null DataContext yields null. A DataContext of any other type throws
				// InvalidCastException.
				return (CellDataViewModel)this.DataContext;
			}
		}

		void CellDataControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			UpdateModelVisibility();
		}

		void UpdateModelVisibility()
		{
			// Without a model there is nothing to update.
			if (Model != null)
			{
				Model.ControlVisible = this.IsVisible;
			}
		}
	}
}
