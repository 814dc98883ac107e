namespace CyriRen.Atlas6.ManagementStudio.Shared
{
    /// <summary>
    /// ファイルダイアログAPIのパラメータ用クラス
    /// </summary>
    public class FileDialogSettings
    {
        /// <summary>
        /// ダイアログタイトル
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// デフォルト拡張子
        /// </summary>
        public string DefaultExt { get; set; }

        /// <summary>
        /// 単一ファイル選択用。初期状態にセットされるファイル名。
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 複数ファイル選択用。選択完了時のファイル名リスト。
        /// </summary>
        public string[] FileNames { get; set; }

        /// <summary>
        /// フィルタ文字列
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        /// ダイアログ内で初期状態に選択されているフィルタのインデックス。
        /// </summary>
        public int FilterIndex { get; set; }

        /// <summary>
        /// 初期フォルダ
        /// </summary>
        public string InitialDirectory { get; set; }

        /// <summary>
        /// ファイルの存在チェックを行うか
        /// </summary>
        public bool CheckFileExists { get; set; }

        /// <summary>
        /// ファイルパスの存在チェックを行うか
        /// </summary>
        public bool CheckPathExists { get; set; }
    }
}
