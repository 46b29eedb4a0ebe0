namespace Tallavel.Access.ControlLibrary.Other.DragAndDrop
{
    /// <summary>Parameter of a drop command: the item that was dragged and the item it was dropped on.</summary>
    public class DragDropObject
    {
        public DragDropObject(object dragObject, object dropObject)
        {
            DragObject = dragObject;
            DropObject = dropObject;
        }

        public object DragObject { get; }

        public object DropObject { get; }
    }
}
