// Stand-in for the WPFExtensions zoom control (not available): a plain content control; the program only overrides its drag and drop.
using System.Windows.Controls;

namespace WPFExtensions.Controls
{
    public class ZoomControl : ContentControl
    {
    }
}
