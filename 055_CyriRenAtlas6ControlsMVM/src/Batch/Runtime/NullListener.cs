/*
 * Declares a batch runner listener that takes all of its behaviour from BatchRunnerListenerBase
 * and adds nothing.
 */
using System.Collections.Concurrent;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.CommonClient.AddIn;
using CyriRen.Atlas6.Common;
using System.Xml.XPath;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.Controls.MVM.Batch.Runtime
{
    public class NullListener : BatchRunnerListenerBase
    { }
}
