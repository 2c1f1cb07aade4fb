/*
 * Keeps one application-wide selection of app objects. SetItems stores a list copy of the items,
 * then sends an empty message on the default messenger so recipients read Items again.
 */
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using TeldaVan.Core.AppObjects;

namespace TeldaVan.Core.Utility
{
    public static class GlobalAppObjectSelection
    {
        public static List<AppObject> Items { get; private set; } = new List<AppObject>();

        public static void SetItems(IEnumerable<AppObject> items)
        {
            Items = items.ToList();
            Messenger.Default.Send(new SetGlobalAppObjectSelectionMessage());
        }
    }

    public class SetGlobalAppObjectSelectionMessage
    {
    }
}
