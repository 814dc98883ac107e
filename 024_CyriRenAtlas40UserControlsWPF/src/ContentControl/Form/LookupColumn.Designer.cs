namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
        #region Helper classes

        internal class LookupColumn
        {
            public string Name { get; set; }
            public string Label { get; set; }
            public LookupColumn(string name, string label)
            {
                this.Name = name;
                this.Label = label;
            }
        }

        #endregion

}
