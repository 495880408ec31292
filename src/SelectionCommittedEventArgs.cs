using System;
using System.Drawing;

namespace PaperCutter
{
    /// <summary>
    /// Raised by ImageCanvas when a mouse drag ends with a changed selection. Carries the
    /// selection from before the drag, which Form1 stores as one undo entry.
    /// </summary>
    public class SelectionCommittedEventArgs : EventArgs
    {
        public SelectionCommittedEventArgs(bool previousHasSelection, RectangleF previousSelection)
        {
            PreviousHasSelection = previousHasSelection;
            PreviousSelection = previousSelection;
        }

        public bool PreviousHasSelection { get; }
        public RectangleF PreviousSelection { get; }
    }
}
