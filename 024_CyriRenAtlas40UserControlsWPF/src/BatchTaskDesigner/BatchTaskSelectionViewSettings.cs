/*
 * Supplies view flags where the create-new and saved-task options are shown only in designer mode.
 */
namespace BatchTaskDesigner
{
    public sealed class BatchTaskSelectionViewSettings
    {
        public BatchTaskSelectionViewSettings(bool isDesigner)
        {
            IsDesigner = isDesigner;
        }

        /// <summary>
        /// Both visibility flags mirror IsDesigner and cannot differ from it or from each other.
        /// </summary>
        public bool IsCreateNewVisible
        {
            get { return IsDesigner; }
        }

        public bool IsSavedTaskVisible
        {
            get { return IsDesigner; }
        }

        public bool IsDesigner { get; private set; }
    }
}
