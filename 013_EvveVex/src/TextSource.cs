using System;

namespace EvveVex
{
    /// <summary>
    /// A text made on demand (Source) with the list that is invoked when it changes, and the
    /// action that saves what it shows.
    /// </summary>
    public class TextSource
    {
        readonly Func<string> Text;
        readonly Action SaveAction;
        public readonly ActionList Changed;

        public TextSource(Func<string> text, Action save, ActionList changed)
        {
            Text = text;
            SaveAction = save;
            Changed = changed;
        }

        public string Source { get { return Text(); } }

        public bool CanSave { get { return SaveAction != null; } }

        public void Save()
        {
            if (SaveAction != null) SaveAction();
        }
    }
}
