/*
 * Read-only record of one saved calculation: its title, full file path, shared flag and loaded
 * query. GetSavedCalculations builds these, and the helper's save and delete methods read them.
 */
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.ColumnFormula.ViewModel
{
    public class SavedQueryViewModel
    {
        private readonly string _title;
        private readonly bool _isShared;
        private readonly Query _query;
        private readonly string _fileName;

        public SavedQueryViewModel(string title, string fullFileName, bool isShared, Query query)
        {
            _fileName = fullFileName;
            _title = title;
            _isShared = isShared;            
            _query = query;
        }

        public string Title { get { return _title;}}
        public bool IsShared { get { return _isShared;} }
        public Query Query { get { return _query; } }
        /// <summary>
        /// A null file name reads as empty, so this getter never returns null.
        /// </summary>
        public string FileName { get { return _fileName?? string.Empty; } }

        /// <summary>
        /// Entries match only when both file name and shared flag match, so the same name in shared
        /// and local storage counts as two entries. A null argument gives false.
        /// </summary>
        public bool AreEqual(SavedQueryViewModel obj)
        {
            if (obj == null)
            {
                return false;
            }
            return obj.FileName.Equals(FileName) && obj.IsShared == IsShared;
        }
    }
}
