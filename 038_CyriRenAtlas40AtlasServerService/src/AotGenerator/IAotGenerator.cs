/*
 * Declares a contract for building an Aot from an AxaptaObject node over an Axapta session; one
 * overload adds a propertiesOnly flag.
 */
using Microsoft.Dynamics.BusinessConnectorNet;
using CyriRen.Atlas40.AtlasCommon.AxType;

namespace CyriRen.Atlas40.AtlasServerServiceLibrary.AotGenerator
{
    public interface IAotGenerator
    {
        void GenerateAot(Axapta axapta, AxaptaObject aotNode, Aot aot);
        void GenerateAot(Axapta axapta, AxaptaObject aotNode, bool propertiesOnly, Aot aot);
    }
}
