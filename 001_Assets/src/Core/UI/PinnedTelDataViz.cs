/*
 * Records which telemetry items are pinned as graphs or as details, with each pin's position and
 * size. PinnedTelemetryWidget keeps its layout as two-element float arrays and converts to and
 * from a Vector2-based Layout or a Widget. PinnedTelemetryLayout keeps one dictionary per kind,
 * keyed by PrivedexID with a list of pins per key. It raises OnPinnedItemsUpdated after adds,
 * removes and layout changes so listeners can react.
 */
using System.Collections.Generic;
using UnityEngine.Events;

namespace EVRAFEN.Telemetry
{
    /// <summary>
    /// It is a Telemetry Visualization aka PinnedTelWidget that can be set to a specific telemetry item
    /// </summary>
    [System.Serializable]
    public class PinnedTelemetryWidget
    {


        public string TelemetryID { get; set; }
        public float[] Position { get; set; } = new float[2]; // left, bottom
        public float[] Size { get; set; } = new float[2]; // width, height

        public PinnedTelemetryWidget() { }

        /// <summary>
        /// Copies the metadata's ID and the layout's x and y values into the arrays, which their
        /// initializers have already allocated.
        /// </summary>
        public PinnedTelemetryWidget(TelemetryMetadata metadata, Layout layout)
        {
            TelemetryID = metadata.ID;
            Position[0] = layout.Position.x;
            Position[1] = layout.Position.y;
            Size[0] = layout.Size.x;
            Size[1] = layout.Size.y;
        }

        /// <summary>
        /// Overwrites both arrays with the widget's current position and size, keeping the same
        /// TelemetryID.
        /// </summary>
        public void AssignWidget(Widget widget)
        {
            var arr = widget.GetPosition();
            Position[0] = arr.x;
            Position[1] = arr.y;
            arr = widget.GetSize();
            Size[0] = arr.x;
            Size[1] = arr.y;
        }

        public Layout GetLayout()
        {
            return new Layout(Position, Size);
        }

        /// <summary>
        /// The parameterless constructor gives position (0,0) and size (1,1); the array constructor
        /// reads index 0 and 1 of each array, so both need at least two elements.
        /// </summary>
        public class Layout
        {
            public UnityEngine.Vector2 Position;
            public UnityEngine.Vector2 Size;
            public Layout()
            {
                Position = UnityEngine.Vector2.zero;
                Size = UnityEngine.Vector2.one;
            }
            public Layout(float[] position, float[] size)
            {
                Position = new UnityEngine.Vector2(position[0], position[1]);
                Size = new UnityEngine.Vector2(size[0], size[1]);
            }
        }
    }

    /// <summary>
    /// This class saves the pinned dock layout that can be later retrieved
    /// </summary>
    [System.Serializable]
    public class PinnedTelemetryLayout
    {
        /// <summary>
        /// Raised after every add and remove, even when nothing changed, and after a layout update
        /// only when the pin was found.
        /// </summary>
        public event UnityAction OnPinnedItemsUpdated;

        /// <summary>
        /// The add methods skip an ID already present under the same PrivedexID, so entries added
        /// through them are unique per ID within a list.
        /// </summary>
        public Dictionary<string, List<PinnedTelemetryWidget>> GraphsTelemetryItems { get; set; } = new Dictionary<string, List<PinnedTelemetryWidget>>();

        public Dictionary<string, List<PinnedTelemetryWidget>> DetailsTelemetryItems { get; set; } = new Dictionary<string, List<PinnedTelemetryWidget>>();

        /// <summary>
        /// Does nothing and raises no event when the PrivedexID has no list or no pin in it has
        /// this ID; otherwise copies the widget's layout into the pin.
        /// </summary>
        public void SetPinnedGraphItemWidgetDetails(TelemetryMetadata telemItemToSet, Widget widget)
        {
            if (!GraphsTelemetryItems.ContainsKey(telemItemToSet.PrivedexID))
            {
                return;
            }

            PinnedTelemetryWidget item = GraphsTelemetryItems[telemItemToSet.PrivedexID].Find(a => a.TelemetryID == telemItemToSet.ID);
            if (item != null)
            {
                item.AssignWidget(widget);
                OnPinnedItemsUpdated?.Invoke();
            }
        }

        /// <summary>
        /// Same as the graph version, for detail pins.
        /// </summary>
        public void SetPinnedDetailItemWidgetDetails(TelemetryMetadata telemItemToSet, Widget widget)
        {
            if (!DetailsTelemetryItems.ContainsKey(telemItemToSet.PrivedexID))
            {
                return;
            }

            PinnedTelemetryWidget item = DetailsTelemetryItems[telemItemToSet.PrivedexID].Find(a => a.TelemetryID == telemItemToSet.ID);
            if (item != null)
            {
                item.AssignWidget(widget);
                OnPinnedItemsUpdated?.Invoke();
            }
        }

        /// <summary>
        /// A new PrivedexID gets a fresh one-pin list, and a known one gets the pin appended unless
        /// its ID is already there. In that case the stored layout is kept and the given one is
        /// ignored.
        /// </summary>
        public void AddPinnedGraphItem(TelemetryMetadata itemToPin, PinnedTelemetryWidget.Layout layout)
        {
            if (GraphsTelemetryItems.ContainsKey(itemToPin.PrivedexID))
            {
                if (GraphsTelemetryItems[itemToPin.PrivedexID].Find(widget => widget.TelemetryID == itemToPin.ID) == null)
                {
                    GraphsTelemetryItems[itemToPin.PrivedexID].Add(new PinnedTelemetryWidget(itemToPin, layout));
                }
            }
            else
            {
                List<PinnedTelemetryWidget> pinnedTelemItems = new List<PinnedTelemetryWidget>();
                pinnedTelemItems.Add(new PinnedTelemetryWidget(itemToPin, layout));
                GraphsTelemetryItems.Add(itemToPin.PrivedexID, pinnedTelemItems);
            }
            OnPinnedItemsUpdated?.Invoke();
        }

        public void AddPinnedDetailsItem(TelemetryMetadata itemToPin, PinnedTelemetryWidget.Layout layout)
        {
            if (DetailsTelemetryItems.ContainsKey(itemToPin.PrivedexID))
            {
                if (DetailsTelemetryItems[itemToPin.PrivedexID].Find(widget => widget.TelemetryID == itemToPin.ID) == null)
                {
                    DetailsTelemetryItems[itemToPin.PrivedexID].Add(new PinnedTelemetryWidget(itemToPin, layout));
                }
            }
            else
            {
                List<PinnedTelemetryWidget> pinnedTelemItems = new List<PinnedTelemetryWidget>();
                pinnedTelemItems.Add(new PinnedTelemetryWidget(itemToPin, layout));
                DetailsTelemetryItems.Add(itemToPin.PrivedexID, pinnedTelemItems);
            }
            OnPinnedItemsUpdated?.Invoke();
        }

        /// <summary>
        /// Removes the pin with this ID and drops the PrivedexID key once its list is empty, so
        /// removing the last graph pin under a key removes the key itself. An unknown ID leaves the
        /// list unchanged.
        /// </summary>
        public void RemovePinnedGraphItem(TelemetryMetadata itemToRemove)
        {
            if (GraphsTelemetryItems.ContainsKey(itemToRemove.PrivedexID))
            {
                var pinnedTelemData = GraphsTelemetryItems[itemToRemove.PrivedexID].Find(widget => widget.TelemetryID == itemToRemove.ID);
                GraphsTelemetryItems[itemToRemove.PrivedexID].Remove(pinnedTelemData);
                if (GraphsTelemetryItems[itemToRemove.PrivedexID].Count == 0)
                {
                    GraphsTelemetryItems.Remove(itemToRemove.PrivedexID);
                }
            }
            OnPinnedItemsUpdated?.Invoke();
        }

        /// <summary>
        /// Same as RemovePinnedGraphItem, for detail pins.
        /// </summary>
        public void RemovePinnedDetailsItem(TelemetryMetadata itemToRemove)
        {
            if (DetailsTelemetryItems.ContainsKey(itemToRemove.PrivedexID))
            {
                var pinnedTelemData = DetailsTelemetryItems[itemToRemove.PrivedexID].Find(item => item.TelemetryID == itemToRemove.ID);
                DetailsTelemetryItems[itemToRemove.PrivedexID].Remove(pinnedTelemData);
                if (DetailsTelemetryItems[itemToRemove.PrivedexID].Count == 0)
                {
                    DetailsTelemetryItems.Remove(itemToRemove.PrivedexID);
                }
            }
            OnPinnedItemsUpdated?.Invoke();
        }
    }
}
