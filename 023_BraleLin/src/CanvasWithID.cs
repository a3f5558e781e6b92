using System;
using System.Windows;
using System.Windows.Controls;

namespace BraleLin
{
    public class CanvasWithID : Grid, ICloneable     //Derives from Grid base class
    {
        private static int _sCanvasID; //Holds the ID of the next canvas to be created
        private int _id; //Holds this instance's Canvas ID

        public static int CanvasID
        {
            get
            {
                return _sCanvasID;
            }
        }
        public int ID   //The canvas ID is readonly
        {
            get
            {
                return _id;
            }
        }

        public CanvasWithID()
        {
            // IDs start at zero and count up per instance; the counter is unsynchronized and
            // overflows past int.MaxValue.
            _id = _sCanvasID;
            _sCanvasID++;
            Margin = new Thickness(5);
            Focusable = false;
        }
        public object Clone()   //A clone of this Canvas with the same ID
        {
            // Constructing the clone still consumes a new value from the static counter, so the
            // next ID skips one even though the clone keeps this ID.
            var clone = new CanvasWithID();
            // Grid placement attached properties are copied, so the clone occupies the same cells.
            SetColumn(clone, GetColumn(this));
            SetColumnSpan(clone, GetColumnSpan(this));
            SetRow(clone, GetRow(this));
            SetRowSpan(clone, GetRowSpan(this));
            clone._id = ID;
            return clone;
        }
    }
}
