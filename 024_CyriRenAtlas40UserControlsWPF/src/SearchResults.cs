/*
 * Row model for the label grid: it holds the checkbox state, the label id and the label text, and
 * each setter raises PropertyChanged so bound cells refresh. Equality is by LabelId alone, which
 * the label control relies on when it removes and reinserts the current selection at the top of
 * its list.
 */
using System.ComponentModel;

namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
    /// The SearchResults class stores the Selection status, the Label ID and the actual label string. This aids with the database querying and
    /// also the data-binding in Xaml.
    /// </summary>
    public class SearchResults: INotifyPropertyChanged
    {
        #region register variables

        bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            // Raises PropertyChanged on every set, even when the value is unchanged.
            set { _isSelected = value;  OnPropertyChanged("IsSelected"); }
        }

        string _label;
        string _labelId;
        
        public string LabelId
        {
            get
            {
                return _labelId;
            }
            set
            {
                _labelId = value;
                OnPropertyChanged("LabelId");
            }
        }

        public string LabelString
        {
            get
            {
                return _label;
            }
            set
            {
                _label = value;
                OnPropertyChanged("LabelString");
            }
        }
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
      
        /// <summary>
        /// Raises the event only when there are subscribers; prop is passed through as the changed
        /// property name.
        /// </summary>
        public void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }
        #endregion
        /// <summary>
        /// True only for another SearchResults whose LabelId is equal; IsSelected and LabelString
        /// are not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool returnBool = false;
            if (obj is SearchResults)
            {
                returnBool = (((SearchResults)obj).LabelId.Equals(LabelId));
            }
            
            return returnBool;
        }
   
    }


}
