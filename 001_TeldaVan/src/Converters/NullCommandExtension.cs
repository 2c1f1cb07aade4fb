/*
 * Gives XAML a command that does nothing and can never execute.
 */
using System;
using System.Windows.Markup;
using TeldaVan.Core.Utility;

namespace TeldaVan.Converters
{
	public class NullCommandExtension : MarkupExtension
	{
		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			// A CanExecute of false disables any control bound to this command.
			return new RelayCommand(p => { }, p => false);
		}
	}
}
