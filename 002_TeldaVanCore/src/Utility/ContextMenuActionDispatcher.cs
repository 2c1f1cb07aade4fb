using System;
using System.Collections.Generic;

namespace TeldaVan.Core.Utility
{
    /// <summary>
    /// Actions chosen in a context menu run only after the menu has closed and the right button is
    /// up, so a long action does not run under an open menu.
    /// </summary>
    public static class ContextMenuActionDispatcher
    {
        static bool _menuOpen;
        static bool _rightDown;
        static readonly List<Action> _pending = new List<Action>();

        public static void RightDown() => _rightDown = true;

        public static void RightUp()
        {
            _rightDown = false;
            Flush();
        }

        public static void ContextMenuOpening() => _menuOpen = true;

        public static void ContextMenuClosing()
        {
            _menuOpen = false;
            Flush();
        }

        public static void Dispatch(Action action)
        {
            _pending.Add(action);
            Flush();
        }

        static void Flush()
        {
            if (_menuOpen || _rightDown)
                return;
            var actions = _pending.ToArray();
            _pending.Clear();
            foreach (var action in actions)
                action();
        }
    }
}
