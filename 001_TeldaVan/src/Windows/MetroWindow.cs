/*
 * An empty subclass of Window that the application's dialogs derive from.
 */
using System.Windows;

namespace TeldaVan.Windows
{
	public class MetroWindow : Window
	{
	}
}
