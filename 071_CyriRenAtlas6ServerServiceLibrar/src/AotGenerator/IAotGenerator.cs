/*
 * Declares how a generator fills an Entity from an AOT node through an Axapta session; the second
 * overload adds a propertiesOnly flag.
 */
namespace CyriRen.Atlas6.ServerServiceLibrary.AX.AotGenerator
{
    using CyriRen.Atlas6.Common.Metadata;

    using Microsoft.Dynamics.BusinessConnectorNet;

    public interface IAotGenerator
    {
        void GenerateAot(Axapta axapta, AxaptaObject aotNode, CyriRen.Atlas6.Common.Metadata.Entity entity);

        void GenerateAot(Axapta axapta, AxaptaObject aotNode, bool propertiesOnly, CyriRen.Atlas6.Common.Metadata.Entity entity);
    }
}
