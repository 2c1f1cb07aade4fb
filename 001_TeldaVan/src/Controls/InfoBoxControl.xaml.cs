/*
 * Adds three dependency properties to a UserControl for XAML binding: the body text, the header
 * text and whether the header is shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TeldaVan.Controls
{
	/// <summary>
	/// Interaction logic for InfoBoxControl.xaml
	/// </summary>
	public partial class InfoBoxControl : UserControl
	{
		/// <summary>
		/// Defaults to null, so an unset text shows nothing.
		/// </summary>
		public static readonly DependencyProperty InfoTextProperty =
   DependencyProperty.Register("InfoText", typeof(string),
   typeof(InfoBoxControl),new PropertyMetadata(null));
		public static readonly DependencyProperty InfoHeaderProperty =
				   DependencyProperty.Register("InfoHeader", typeof(string),
				   typeof(InfoBoxControl), new PropertyMetadata(null));

		/// <summary>
		/// Defaults to true, so the header shows unless it is turned off.
		/// </summary>
		public static readonly DependencyProperty IsHeaderVisibleProperty =
   DependencyProperty.Register("IsHeaderVisible", typeof(bool),
   typeof(InfoBoxControl), new PropertyMetadata(true));

		public InfoBoxControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// These wrappers only call GetValue and SetValue. XAML bindings set the dependency
		/// property directly, so any logic added to a setter would be skipped.
		/// </summary>
		public string InfoText
		{
			get
			{
				return (String)GetValue(InfoTextProperty);
			}
			set
			{
				SetValue(InfoTextProperty, value);
			}
		}

		public string InfoHeader
		{
			get
			{
				return (String)GetValue(InfoHeaderProperty);
			}
			set
			{
				SetValue(InfoHeaderProperty, value);
			}
		}

		public bool IsHeaderVisible
		{
			get
			{
				return (bool)GetValue(IsHeaderVisibleProperty);
			}
			set
			{
				SetValue(IsHeaderVisibleProperty, value);
			}
		}
	}
}
