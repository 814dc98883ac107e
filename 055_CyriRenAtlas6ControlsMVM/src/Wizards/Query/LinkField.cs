using System;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query
{
    public class LinkField
    {
        /// <summary>
        /// A null field is accepted, but Name and Label then stay null.
        /// </summary>
        public LinkField(NewQuery query, NewField field, Func<NewQuery, int> getSourceIndex)
        {
            Query = query;
            Field = field;
            GetSourceIndex = getSourceIndex;

            if (Field != null)
            {
                Name = Field.Name;
                Label = Field.DisplayLabel;
            }
        }
        public NewQuery Query { get; set; }

        public NewField Field { get; set; }

        public Func<NewQuery, int> GetSourceIndex { get; set; }

        /// <summary>
        /// Field name for the field that is joined
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Field name or label for the field that is joined
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// The index is computed on each read through the supplied delegate, so it follows later
        /// changes in query order. GetSourceIndex must be set before this is read.
        /// </summary>
        public int SourceQueryIndex
        {
            get { return GetSourceIndex.Invoke(Query); }
        }

        public bool IsEqual(LinkField other)
        {
           if(other == null) return false;
             // Queries are compared by reference, while fields are compared with the field's own
             // IsEqual.
             return (object)other.Query == (object)Query && other.Field.IsEqual(Field);
        }
    }
}
