/*
 * Sends a set-override-wait-cursor message when constructed and a reset message when disposed, so
 * a using block brackets the override.
 */
using System;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;

namespace CyriRen.Atlas6.Designer.DB.MVM.Utils
{
    public class OverrideWaitCursor : IDisposable
    {
        public OverrideWaitCursor()
        {
            Messenger.Default.Send(string.Empty, Constants.MessageToken.SetOverRideWaitCursor);
        }

        public void Dispose()
        {
            Messenger.Default.Send(string.Empty, Constants.MessageToken.ResetOverRideWaitCursor);
        }
    }
}
