/*
 * Creates a named mutex for single-instance checks. The name has the current user name appended,
 * so each user gets their own first instance.
 */
using System;
using System.Threading;

namespace CyriRen.Atlas6.CommonClient.Common
{
    public static class SingleInstanceHelper
    {
        public static Mutex CreateAppMutex(string uniqueName, out bool firstInstance)
        {
            // Initial ownership is requested, and firstInstance is true only if this call created
            // the mutex.
            return new Mutex(true, GetApplicationIdentifier(uniqueName), out firstInstance);
        }

        public static string GetApplicationIdentifier(string uniqueName)
        {
            return uniqueName + Environment.UserName;
        }
    }
}
