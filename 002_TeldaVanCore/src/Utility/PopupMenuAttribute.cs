/*
 * Declares two method attributes keyed by a menu path. PopupMenuAttribute also carries an optional
 * image name and an integer weight, while PopupMenuEnabledAttribute carries only the path.
 */
using System;

namespace TeldaVan.Core.Utility
{
    [AttributeUsage(AttributeTargets.Method)]
    public class PopupMenuAttribute : Attribute
    {
        public PopupMenuAttribute(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
        public string ImageName { get; set; }
        public int Weight { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class PopupMenuEnabledAttribute : Attribute
    {
        public PopupMenuEnabledAttribute(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }
}
