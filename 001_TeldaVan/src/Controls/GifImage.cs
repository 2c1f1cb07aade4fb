/*
 * Plain Image subclass that adds no members of its own.
 */
using System.Windows.Controls;

namespace TeldaVan.Controls
{
    public class GifImage : Image
    {
    }
}
