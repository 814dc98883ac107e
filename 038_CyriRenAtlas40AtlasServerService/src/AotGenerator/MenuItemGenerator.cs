/*
 * Fills a menu item's Aot attributes from its "name # value" property lines, matched against the
 * AotFieldProperties names; only Name, Label and HelpText are kept. Labels and help text starting
 * with '@' are resolved through ServerUtility.GetLabel after the base setup has run.
 */
using System;
using Microsoft.Dynamics.BusinessConnectorNet;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;

namespace CyriRen.Atlas40.AtlasServerServiceLibrary.AotGenerator
{
    /// <summary>
    /// Generator for menu item nodes; it reads properties only and adds no fields or relations.
    /// </summary>
    class MenuItemGenerator : BaseAotGenerator
    {
        public override void GenerateAot(Axapta axapta,
                                         AxaptaObject aotMenuItem, Aot aot)
        {
            base.GenerateAot(axapta, aotMenuItem, aot);

            this.ExtractMenuItemProperties(aotMenuItem);
        }

        /// <summary>
        /// Uses Attributes.Add rather than the indexer, so each of Name, Label and HelpText is
        /// added once as it is found.
        /// </summary>
        private void ExtractMenuItemProperties(AxaptaObject aotMenuItem)
        {
            string axMenuItemPropertiesStr = (string)aotMenuItem.Call("AOTgetProperties");
            string[] axMenuItemProperties = axMenuItemPropertiesStr.Split('\n');
            foreach (string axMenuItemProperty in axMenuItemProperties)
            {
                if (axMenuItemProperty.Contains("#"))
                {
                    string[] nameValue = axMenuItemProperty.Split('#');
                    string name = nameValue[0].Trim();
                    string value = nameValue[1].Trim();

                    if (Enum.IsDefined(typeof(AotFieldProperties), name))
                    {
                        AotFieldProperties enumName = (AotFieldProperties)Enum.Parse(typeof(AotFieldProperties), name);
                        switch (enumName)
                        {
                            case AotFieldProperties.Name:
                                AotObj.Attributes.Add("Name", value);
                                break;
                            // For Label only the resolved text is stored; unlike HelpText, the raw
                            // '@' id is not kept.
                            case AotFieldProperties.Label:
                                if (value.StartsWith("@"))
                                {
                                    value = ServerUtility.GetLabel(value, Ax);
                                }
                                AotObj.Attributes.Add("Label", value);
                                break;
                            // A help value starting with '@' is stored as RawHelpText and its
                            // resolved text as HelpText.
                            case AotFieldProperties.HelpText:
                                if (value.StartsWith("@"))
                                {
                                    AotObj.Attributes.Add("RawHelpText", value);
                                    value = ServerUtility.GetLabel(value, Ax);
                                }
                                AotObj.Attributes.Add("HelpText", value);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
        }
    }
}
