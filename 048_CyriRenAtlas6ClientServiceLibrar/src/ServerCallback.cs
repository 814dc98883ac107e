/*
 * Declares a callback type whose Signal method does nothing.
 */
using CyriRen.Atlas6.Contracts.Contract;

namespace CyriRen.Atlas6.ClientServiceLibrary
{
    public class ServerCallback
    {
        public void Signal()
        {
        }
    }
}
