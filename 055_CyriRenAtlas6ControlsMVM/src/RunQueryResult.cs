/*
 * Collects the exceptions of one or more query runs. Errors are added one at a time or merged in
 * from another result; GetError exposes the first message and RaiseException rethrows them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyriRen.Atlas6.Controls.MVM
{
    public class RunQueryResult
    {
        #region Public Methods

        public void AddError(Exception e)
        {
            // Null is ignored, so it never makes HasErrors true.
            if (e != null)
            {
                Exceptions.Add(e);
            }
        }

        public bool HasErrors
        {
            get
            {
                return Exceptions.Any();
            }
        }

        public void Merge(RunQueryResult result)
        {
            if (result != null)
            {
                Exceptions.AddRange(result.Exceptions);
            }
        }

        public string GetError()
        {
            // Returns an empty string when no errors were recorded; otherwise only the first
            // exception's message is returned.
            return Exceptions.FirstOrDefault() == null ? string.Empty : Exceptions.FirstOrDefault().Message;
        }

        public void RaiseException()
        {
            // A single exception is rethrown as is, two or more are wrapped in an
            // AggregateException, and with none nothing is thrown.
            if (Exceptions.Any())
            {
                if (Exceptions.Count == 1)
                    throw Exceptions.First();
                if (Exceptions.Count > 1)
                    throw new AggregateException(Exceptions.ToArray());
            }
        }

        private List<Exception> Exceptions { get; } = new List<Exception>();
        #endregion
    }
}
