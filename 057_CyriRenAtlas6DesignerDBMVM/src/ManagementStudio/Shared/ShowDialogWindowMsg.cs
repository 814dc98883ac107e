namespace CyriRen.Atlas6.ManagementStudio.Shared
{
    /// <summary>
    /// Dialog Window Messageクラス
    /// </summary>
    /// <typeparam name="T">結果値 Type</typeparam>
    public class ShowDialogWindowMsg<T>
    {
        /// <summary>
        /// Construnctor
        /// </summary>
        /// <param name="paramObject">結果値</param>
        public ShowDialogWindowMsg(T paramObject)
        {
            // ParamObject is fixed at construction; the receiver reports back only through
            // DialogResult and Tag.
            ParamObject = paramObject;
        }

        /// <summary>
        /// DialogResult
        /// </summary>
        public MessageBoxResultEnum DialogResult { get; set; }

        /// <summary>
        /// 渡される値
        /// </summary>
        public T ParamObject { get; private set; }

        /// <summary>
        /// 任意で設定できるオブジェクト情報
        /// </summary>
        public object Tag { get; set; }
    }
}
