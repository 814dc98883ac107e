/*
 * Declares entity lookups keyed by connection name: all entities for a connection, or one entity
 * by table name.
 */
using CyriRen.Atlas6.Common.Metadata;
using System;
using System.Collections.Generic;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.SuggestionsManager.TableSelector
{
    public delegate List<Entity> GetConnectionEntitiesDelegate(String connectionName);
    public delegate Entity GetEntityByNameDelegate(String connectionName, String tableName);
}
