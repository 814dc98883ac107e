namespace CyriRen.Atlas6.Controls.MVM.Common
{
    /// <summary>
    /// Both indexes are zero based; From equal to To means the item was dropped where it started.
    /// </summary>
    public class DragMoveParameter
    {
        /// <summary>
        /// Position where drag is initiated, zero based index
        /// </summary>
        public int From { get; set; }

        /// <summary>
        /// Position where drag ended, zero based index
        /// </summary>
        public int To { get; set; }
    }
}
