/*
 * Holds one validation message, set only by the constructor, and returns it from ToString so the
 * error displays as its text.
 */
using System.Windows.Controls;

namespace CyriRen.Atlas40.UserControlsWPF.Common
{
    public class AtlasQueryValidatorError
    {
        public string Message { get; private set; }

        public AtlasQueryValidatorError(string message)
        {
            Message = message;
        }

        public override string ToString()
        {
            return Message;
        }
    }
}
