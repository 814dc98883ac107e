namespace CyriRen.Atlas6.Controls.DocumentProperties.CacheHub {
	using System.Windows;
	using System.Windows.Controls;

	using CyriRen.Atlas6.Controls.MVM;
	using CyriRen.Atlas6.Controls.MVM.DocumentProperties.CacheHub;

	/// <summary>
	/// Interaction logic for CacheListView.xaml.
	/// </summary>
	[ViewModelDataType(typeof(CacheListViewModel))]
    public partial class CacheListView {
		/// <summary>
		/// Initializes a new instance of the <see cref="CacheListView"/> class.
		/// </summary>
		public CacheListView() {
			InitializeComponent();
		}

		/// <summary>
		/// Simple sample data for this view.
		/// </summary>
		public static CacheListViewModel SampleData {
			// Each read builds a fresh instance.
			get {
			    // All constructor arguments are null; the instance only supplies three named cache
			    // entries.
			    var vm = new CacheListViewModel(null, null, null, null) {
			        CacheList = {
			            new CacheItem(null, null) {CacheName = "Cache 1"},
			            new CacheItem(null, null) {CacheName = "Cache 2"},
			            new CacheItem(null, null) {CacheName = "Cache 3"}
			        }
			    };

			    return vm;
			}
		}
	}
}
