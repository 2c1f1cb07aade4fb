/*
 * Holds one shared Unity container, and Dialog resolves the dialog service from it on each access.
 */
using TeldaVan.Core.Interfaces;
using Unity;

namespace TeldaVan.Core.Utility
{
    public static class Injecting
    {
        public static IUnityContainer Container { get; } = new UnityContainer();

        public static IDialogService Dialog => Container.Resolve<IDialogService>();
    }
}
