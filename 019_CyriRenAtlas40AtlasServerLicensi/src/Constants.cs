/*
 * Tokens that keep Messenger exception and text messages on separate handlers.
 */
using System;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;

namespace CyriRen.Atlas40.AtlasServerLicensingApp
{
    public class Constants
    {
		public enum MessageToken
		{
			Exception,
			Message
		}
    }
}
