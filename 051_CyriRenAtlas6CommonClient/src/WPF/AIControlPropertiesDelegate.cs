/*
 * Declares the callback shapes for control property updates and for selection changes that carry a
 * dependency list.
 */
using CyriRen.Atlas6.Common;

namespace CyriRen.Atlas6.CommonClient.WPF
{
	public delegate void AIControlPropertiesDelegate(AIControlProperties controlProperties);

	public delegate void AIControlPropertiesSelectionDelegate(AIControlProperties controlProperties, NameValueNodeClass dependencyList);
}
