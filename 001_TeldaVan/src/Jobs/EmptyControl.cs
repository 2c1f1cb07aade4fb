/*
 * UserControl subclass with no content or members of its own.
 */
using System.Windows.Controls;

namespace TeldaVan.Jobs
{
    public class EmptyControl : UserControl
    {
    }
}
