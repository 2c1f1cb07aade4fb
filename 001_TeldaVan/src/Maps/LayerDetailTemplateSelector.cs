/*
 * Chooses the control type shown for a layer item: GridLayerDetailControl for any GridMapLayer,
 * subclasses included, and EmptyControl for everything else, null included.
 */
using TeldaVan.Core.Maps;
using TeldaVan.Core.Utility;
using TeldaVan.Jobs;
using System;

namespace TeldaVan.Maps
{
    public class LayerDetailTemplateSelector : DataTemplateSelectorBase
    {
        protected override Type GetControlType(object item)
        {
            if (item is GridMapLayer)
                return typeof(GridLayerDetailControl);
            
            return typeof(EmptyControl);
        }
    }
}
