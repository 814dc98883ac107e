using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Uploads;
using CyriRen.Atlas6.Controls.MVM.Batch.Inspector.StepBuilders;

namespace CyriRen.Atlas6.Controls.MVM.Batch.Inspector
{
    public class AddBatchStepViewModel : GalaSoft.MvvmLight.ViewModelBase, IViewModelDialog, IHelpSource
    {
        private readonly ObservableCollection<StatementBuilderBase> _statementBuilders = new ObservableCollection<StatementBuilderBase>();
        private StatementBuilderBase _selectedBuilder;

        public AddBatchStepViewModel(
            IAtlasController atlas,
            Action<StatementViewModel> addStepCallback,
            Action<string, Action<string>> pickCallback)
        {
            Atlas = atlas;
            AddStepCallback = addStepCallback;

            UploadStatementBuilder = new UploadStatementBuilder(
                Atlas, new UploadStatementViewModel(), false);

            RefreshStatementBuilder = new RefreshStatementBuilder(
                Atlas, new RefreshStatementViewModel(), pickCallback);

            ShowMessageStatementBuilder = new ShowMessageStatementBuilder(
                Atlas, new ShowMessageStatementViewModel());

            SetTextStatementBuilder = new SetTextStatementBuilder(
                Atlas, new SetTextStatementViewModel(), pickCallback);

            StatementBuilders.Add(UploadStatementBuilder);
            StatementBuilders.Add(ShowMessageStatementBuilder);
            StatementBuilders.Add(RefreshStatementBuilder);
            StatementBuilders.Add(SetTextStatementBuilder);
            SelectedBuilder = UploadStatementBuilder;
        }

        public IAtlasController Atlas { get; private set; }
        public Action<StatementViewModel> AddStepCallback { get; private set; }

        public event Action CloseRequest;

        private void Close()
        {
            CloseRequest?.Invoke();
        }

        public HelpViewModel Help => SelectedBuilder?.Help ?? HelpViewModel.Empty;

        public StatementBuilderBase SelectedBuilder
        {
            get
            {
                return _selectedBuilder;
            }
            set
            {
                if (Set(() => SelectedBuilder, ref _selectedBuilder, value))
                {
                    RaisePropertyChanged(() => Help);
                }
            }
        }

        public ObservableCollection<StatementBuilderBase> StatementBuilders
        {
            get
            {
                return _statementBuilders;
            }
        }

        #region Builders

        public UploadStatementBuilder UploadStatementBuilder { get; set; }
        public RefreshStatementBuilder RefreshStatementBuilder { get; set; }
        public ShowMessageStatementBuilder ShowMessageStatementBuilder { get; set; }
        public SetTextStatementBuilder SetTextStatementBuilder { get; set; }

        #endregion

        #region Commands

        public RelayCommand AddStepCommand
        {
            get
            {
                Action action =
                    () =>
                    {
                        try
                        {
                            var s = SelectedBuilder.Build();

                            AddStepCallback(s);

                            Close();
                        }
                        catch (Exception ex)
                        {
#if DEBUG
                            throw;
#else
                            Atlas.View.ShowErrorMessage("Failed to build step", ex);
#endif
                        }
                    };

                Func<bool> canAdd = 
                    () =>
                    {
                        return 
                            SelectedBuilder != null &&
                            SelectedBuilder.CanBuildStep();
                    };

                return new RelayCommand(action, canAdd);
            }
        }

        #endregion

        #region Samples

        static public AddBatchStepViewModel SampleUploadBuilder
        {
            get
            {
                var viewer = CreateSample();

                var builder = viewer.UploadStatementBuilder;

                var query = NewUploadQuery.CreateSampleUploadQuery("");
                query.Title = "Upload 1";
                builder.UploadQueries.Add(new UploadQueryItem(query, builder));
                var query2 = NewUploadQuery.CreateSampleUploadQuery("");
                query2.Title = "Upload 2";
                builder.UploadQueries.Add(new UploadQueryItem(query2, builder));

                builder.SelectedUpload = builder.UploadQueries.First();
                builder.IsSplitByColumn = true;

                return viewer;
            }
        }

        static public AddBatchStepViewModel SampleRefreshBuilder
        {
            get
            {
                var viewer = CreateSample();

                viewer.SelectedBuilder = viewer.RefreshStatementBuilder;

                return viewer;
            }
        }

        static public AddBatchStepViewModel SampleSetTextBuilder
        {
            get
            {
                var viewer = CreateSample();

                viewer.SelectedBuilder = viewer.SetTextStatementBuilder;

                return viewer;
            }
        }

        static public AddBatchStepViewModel SampleShowMessageBuilder
        {
            get
            {
                var viewer = CreateSample();

                viewer.SelectedBuilder = viewer.ShowMessageStatementBuilder;

                return viewer;
            }
        }

        static private AddBatchStepViewModel CreateSample()
        {
            return new AddBatchStepViewModel(
                null, 
                s => { }, 
                null);
        }

        #endregion
    }
}
