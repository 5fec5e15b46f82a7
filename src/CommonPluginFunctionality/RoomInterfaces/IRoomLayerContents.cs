/*
 * Declares what a room layer's contents provide to a room editor: whether a mouse event goes to
 * the room, hit-testing and area selection, item bounds, painting controllers with a preview step
 * and an end step, and a localised status caption with its arguments.
 */
using System.Collections.Generic;
using SolbeTec.Core.Utils;
using SolbeTec.Resources;

namespace CommonPluginFunctionality.RoomInterfaces
{
    public interface IRoomLayerContents
    {
        bool AllowRoomMouseEvent(float _mx, float _my, eMouseButtons _buttons, bool _anyLayerSelectActive);

        ResourceBase FindMouseOverItem(float _mouseX, float _mouseY, bool _clearPrevious);

        List<ResourceBase> SelectItemsInArea(rect _area);

        List<rect> GetItemAABounds(List<GMRItem> _exclusions);

        bool CanPaintControllers(List<ResourceBase> _controllers);
        void PreviewPaintControllers(List<ResourceBase> _controllers, float _mouseX, float _mouseY);
        List<GMRItem> PaintControllers(List<ResourceBase> _controllers, float _mouseX, float _mouseY, List<GMRItem> _selectedItems);
        void EndPaintControllers();
        void GetLayerStatusInfo(float _mouseX, float _mouseY, out string _localisedcaption, out string[] _localisedarguments);
    }
}
