/*
 * Declares callback signatures that receive AIControlProperties, optionally with a
 * NameValueNodeClass dependency list, or a single bool that enables or disables buttons.
 */
using System.Windows;
using CyriRen.Atlas40.AtlasCommon;

namespace CyriRen.Atlas40.AtlasCommonClient
{
    public delegate void AIControlPropertiesDelegate(AIControlProperties controlProperties);
    public delegate void AIControlPropertiesSelectionDelegate(AIControlProperties controlProperties,
        NameValueNodeClass dependencyList);
    public delegate void AIStateIsButtonsEnabled(bool isEnabled);


}
