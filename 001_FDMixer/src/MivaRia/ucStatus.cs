namespace MivaRia
{
    #region MivaRia

    /// <summary>
    /// usStatus allows a developer to display a ucStatus control and associate additional properties with that item.
    /// </summary>
    public class ucStatus : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The FigureType available
        /// </summary>
        public enum FigureType
        {
            /// <summary>
            /// No FigureType
            /// </summary>
            None,
        }

        /// <summary>
        /// This is a virtual Property
        /// </summary>
        public virtual FigureType Figure
        {
            // These are plain auto-properties, not dependency properties, so they can't be binding
            // targets, and setting them redraws nothing unless a derived class overrides them.
            get;
            set;
        }

        /// <summary>
        /// This is a virtual Property
        /// </summary>
        public virtual string Text
        {
            get;
            set;
        }

        /// <summary>
        /// This is a Brush this object shall use.
        /// </summary>
        public virtual System.Windows.Media.Brush Color
        {
            get;
            set;
        }

    }

    #endregion
}
