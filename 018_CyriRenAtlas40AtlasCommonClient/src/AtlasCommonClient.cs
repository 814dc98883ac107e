/*
 * Declares callback signatures for looking up a control by name, to resolve its range reference or
 * read its value.
 */
using CyriRen.Atlas40.AtlasCommon;
using System.Windows;


namespace CyriRen.Atlas40.AtlasCommonClient
{
    public delegate bool RetrieveRangeReferenceDelegate(string controlName, string attributeName, bool isSearchLocal, out string isResolveSelection);
    public delegate string GetControlValueDelegate(string controlName);

}
