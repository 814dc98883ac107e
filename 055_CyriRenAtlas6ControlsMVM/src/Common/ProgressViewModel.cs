using System;
using System.Windows;
using GalaSoft.MvvmLight;

namespace CyriRen.Atlas6.Controls.MVM.Common
{
    public class ProgressViewModel : ViewModelBase, IViewModelDialog
    {
        /// <summary>
        /// This captures the current label that we will diplay for the user. This does not start with a value.
        /// </summary>
        private string _label;
        public string Label
        {
            get { return _label; }
            set { Set(() => Label, ref _label, value); }
        }

        public static ProgressViewModel Sample
        {
            get
            {
                return new ProgressViewModel()
                {
                    Label = "This is a sample label view model",
                };
            }
        }

        private double _percentage;

        /// <summary>
        /// This captures the percentage complete we want to show on the progress bar.
        /// </summary>
        public double Percentage
        {
            get { return _percentage; }
            set { Set(() => Percentage, ref _percentage, value); }
        }

        private int _current;

        /// <summary>
        /// This captures the number of items that have currently completed.
        /// </summary>
        public int Current
        {
            get { return _current; }
            set { Set(() => Current, ref _current, value); }
        }

        private int _total;

        /// <summary>
        /// This captures the total number of items to complete.
        /// </summary>
        public int Total
        {
            get { return _total; }
            set { Set(() => Total, ref _total, value); }
        }

        /// <summary>
        /// This will close the dialog since the dialog does not like to close its self.
        /// </summary>
        public event System.Action CloseRequest;
        /// <summary>
        /// Does nothing when no one listens to CloseRequest.
        /// </summary>
        public void Close()
        {
            if (CloseRequest != null)
                CloseRequest();
        }

        #region IViewModelDialog
        /// <summary>
        /// This is now consumed by the IViewModelDialog
        /// </summary>
        public void Report(int current, int total)
        {
            // The incoming index is zero-based, so it is shown one-based: current 0 of total 4
            // displays as 1 of 4, 25%.
            this.Current = current + 1;
            this.Total = total;
            // A total of zero or less leaves the previous percentage in place, which avoids
            // dividing by zero.
            if (this.Total > 0)
                this.Percentage = (double)this.Current / (double)this.Total * 100;
        }

        public bool SetParentWindow { get; set; }
        #endregion
    }
}
