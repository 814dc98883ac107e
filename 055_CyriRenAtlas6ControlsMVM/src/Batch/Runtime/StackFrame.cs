/*
 * Holds one runtime frame: an error flag plus a dictionary of values keyed by arbitrary objects.
 */
using System.Collections.Generic;

namespace CyriRen.Atlas6.Controls.MVM.Batch.Runtime
{
    public class StackFrame
    {
        public bool IsError { get; set; }
        public Dictionary<object, object> Values = new Dictionary<object, object>();
    }
}
