/*
 * Pairs a drill-down error kind with an optional result object, and DrillDownQueryBase raises it
 * with ReferenceError when a query's references cannot be resolved.
 */
using System;

namespace CyriRen.Atlas40.UserControlsWPF.StandAloneControl
{
    public class DrillDownError
    {

        public enum DrillDownErrorType
        {
            NoError,
            ReferenceError
        }

        public DrillDownErrorType ErrorType { get; set; }
        public Object Result { get; set; }

        public DrillDownError(DrillDownErrorType errorType)
        {
            ErrorType = errorType;
        }
    }
}
