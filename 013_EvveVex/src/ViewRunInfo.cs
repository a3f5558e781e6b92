/*
 * Runtime companion of an open view. On construction it collects the view's elements through
 * WPFTranslation, loads their saved values from the save record and applies them. Save copies
 * current values back, and Close saves, detaches the view from its host decorator and clears the
 * links between run and save record.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvveVex
{
    public class ViewRunInfo
    {
        public ViewSaveInfo SaveInfo;
        public ItemSaveValuesList Values;
        public FrameworkElement View;
        public Decorator Viewer;

        public ViewRunInfo(FrameworkElement view, ViewSaveInfo saveinfo)
        {
            View = view;
            SaveInfo = saveinfo;

            var trans = new WPFTranslation(view);
            Values = new ItemSaveValuesList();
            Values.AddElements(trans.Elements);
            Values.SetFrom(SaveInfo.Values);
            Values.ApplyValues();
        }

        public void Save()
        {
            Values.GetValues();
            SaveInfo.Values.SetFrom(Values);
        }

        public void Close()
        {
            Save();
            SetViewer(null);
            Values.Clear();
            View = null;
            SaveInfo.RunInfo = null;
            SaveInfo = null;
        }

        public void SetViewer(Decorator viewer)
        {
            // The old host is cleared only if it still holds this view and differs from the new
            // one, so reassigning the same decorator does not remove and re-add the child.
            if (Viewer != null && Viewer.Child == View && Viewer != viewer)
                Viewer.Child = null;
            Viewer = viewer;
            if (Viewer != null && Viewer.Child != View)
                Viewer.Child = View;
        }
    }
}
