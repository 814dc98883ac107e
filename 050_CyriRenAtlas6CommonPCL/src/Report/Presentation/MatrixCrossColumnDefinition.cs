/*
 * Describes one matrix output cell column: a value column under a chain of top-column headers,
 * with the header values beside it. The constructor rejects a value column whose Field is null.
 */
using System;
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Common.PCL.Report.Presentation
{
    public class MatrixCrossColumnDefinition : ColumnDefinition
    {
        public readonly List<ColumnGroup> TopColumns = new List<ColumnGroup>();
        public readonly List<object> TopColumnValues = new List<object>();

        public MatrixCrossColumnDefinition(Node topColumnNode, ValueColumnGroup valueColumn)
        {
            TopColumnNode = topColumnNode;
            ValueColumn = valueColumn;

            OutputColumn = ValueColumn.Field;

            if (OutputColumn == null)
                throw new NullReferenceException("Output column cannot be null!");
        }

        public Node TopColumnNode { get; set; }
        public ValueColumnGroup ValueColumn { get; set; }
        
        /// <summary>
        /// Inserting at the front keeps TopColumns and TopColumnValues parallel. Pushing from the
        /// innermost header outwards therefore leaves the outermost header first.
        /// </summary>
        public void Push(ColumnGroup topColumn, object topColumnNodeData)
        {
            TopColumns.Insert(0, topColumn);
            TopColumnValues.Insert(0, topColumnNodeData);
        }
    }
}
