using System.Collections.Generic;
using System.Windows.Input;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
    /// Called by a task pane's OK/Apply buttons with the query it built (insert, update or save it).
    /// </summary>
    public delegate void CtpAotButtonClick(Query query);

    /// <summary>
    /// Called by a task pane's Cancel button.
    /// </summary>
    public delegate void CtpCancelButtonDelegate();

    /// <summary>
    /// Returns the cached formulas of the host document, by data source.
    /// </summary>
    public delegate Dictionary<DataSource, Query> CtpCacheFormulasDelegate();

    /// <summary>
    /// Lets the user pick a cell reference in the host document; returns the reference.
    /// </summary>
    public delegate string CtpRefEditButtonDelegate(string prompt, string title);

    /// <summary>
    /// Returns the references (names) of the host document.
    /// </summary>
    public delegate NameValueNodeClass CtpRefListButtonDelegate();

    /// <summary>
    /// Returns the screen position (x, y) of the task pane.
    /// </summary>
    public delegate int[] GetXY();

    /// <summary>
    /// Called when the user clicks a report tree node's "insert main table" icon.
    /// </summary>
    public delegate void InsertMainTableDelegate(object sender, MouseButtonEventArgs e);

    /// <summary>
    /// Selects the host document's control (content) of the given name.
    /// </summary>
    public delegate void AtlasSelectControlByNameDelegate(string controlName);

    /// <summary>
    /// Deletes the host document's control of the given name and query type; true when deleted.
    /// </summary>
    public delegate bool AtlasControlNameTypeDelegate(string controlName, QueryType queryType);

    /// <summary>
    /// Replaces a data connection name by another in every query of the host document.
    /// </summary>
    public delegate void DataConnectionNameReplaceAll(string oldConnectionName, string newConnectionName);

    /// <summary>
    /// The user picked another data connection for the current query.
    /// </summary>
    public delegate void DataConnectionSelectUpdate(string connectionName);

    /// <summary>
    /// The user asked to replace a missing data connection by another in every query.
    /// </summary>
    public delegate void DataConnectionReplaceAll(string oldConnectionName, string newConnectionName);
}
