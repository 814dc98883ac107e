namespace CyriRen.Atlas40.UserControlsWPF.Common.ViewModel
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using CyriRen.Atlas40.AtlasClientServiceAppShared;
    using CyriRen.Atlas40.AtlasCommon;
    using CyriRen.Atlas40.AtlasCommon.AxType;
    using CyriRen.Atlas40.AtlasCommon.Type;

    /// <summary>
    /// Extension helpers for reading table metadata attributes and for running work in the
    /// background.
    /// </summary>
    public static class CommonHelper
    {
        /// <summary>
        /// Adds all items of target to the collection.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="collection"></param>
        /// <param name="target"></param>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> target)
        {
            // A null collection makes this a no-op. A null target with a non-null collection
            // throws from the foreach. Items go through Add one at a time, so duplicates follow
            // the collection's own rules.
            if (null != collection)
            {
                foreach (T element in target)
                    collection.Add(element);
            }
        }

        /// <summary>
        /// Get Aot (table).
        /// </summary>
        /// <param name="connectionName">Connection Name.</param>
        /// <param name="aotName"></param>
        /// <returns></returns>
        public static Aot GetAot(string connectionName, string aotName)
        {
            try
            {
                // Any failure is logged and turned into null, so callers must check for null
                // rather than catch.
                return ClientService.Client(true).AotByName(connectionName, aotName);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(string.Format("Failed to retrieve aot: {0} - {1} : {2}", connectionName, aotName, ex.Message), ex);
                return null;
            }
        }

        /// <summary>
        /// Get Aot label.
        /// </summary>
        /// <param name="aot">Table.</param>
        /// <returns></returns>
        public static string GetAotLabel(this Aot aot)
        {
            // This getter and the attribute getters below return null when the key is absent. The
            // Aot, field or relation itself must be non-null.
            string label;
            aot.Attributes.TryGetValue("Label", out label);
            return label;
        }

        /// <summary>
        /// Get Aot related field.
        /// </summary>
        /// <param name="aot">Table.</param>
        /// <returns></returns>
        public static string GetAotRelatedField(this Aot aot)
        {
            string result = null;
            aot.Attributes.TryGetValue("RelatedField", out result);
            return result;
        }

        /// <summary>
        /// Get Aot name.
        /// </summary>
        /// <param name="aot">Table.</param>
        /// <returns></returns>
        public static string GetAotName(this Aot aot)
        {
            string result;
            aot.Attributes.TryGetValue("Name", out result);
            return result;
        }

        /// <summary>
        /// Get field label.
        /// </summary>
        /// <param name="field">Field.</param>
        /// <returns></returns>
        public static string GetLabel(this AxField field) 
        {
            string label;
            field.Attributes.TryGetValue("Label", out label);
            return label;
        }

        /// <summary>
        /// Get Field name.
        /// </summary>
        /// <param name="field">Table's field.</param>
        /// <returns>Field's name.</returns>
        public static string GetName(this AxField field)
        {
            string label;
            field.Attributes.TryGetValue("Name", out label);
            return label;
        }

        /// <summary>
        /// Get Field axType.
        /// </summary>
        /// <param name="field">Table's field.</param>
        /// <returns>Field's axType.</returns>
        public static string GetAxType(this AxField field)
        {
            string axType;
            field.Attributes.TryGetValue("Type", out axType);
            return axType;
        }

        /// <summary>
        /// Get Table's MainTable. If Main table is not found returns Null.
        /// </summary>
        /// <param name="connectionName"></param>
        /// <param name="aotName"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public static Aot GetMainTable(string connectionName, string aotName, string fieldName)
        {
            try
            {
                // As with GetAot, a failure is logged and returns null, so callers must check for
                // null.
                return ClientService.Client(true).AotMainTable(connectionName, aotName, fieldName);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(string.Format("Failed to retrieve Main table: {0} - {1} - {2}: {3}", connectionName, aotName, fieldName, ex.Message), ex);
                return null;
            }
        }

        /// <summary>
        /// Get Realtion's name
        /// </summary>
        /// <param name="relation">Table's relation</param>
        /// <returns>Relation name</returns>
        public static string GetRelationName(this AxRelation relation)
        {
            string relationName;
            relation.Attributes.TryGetValue("Name", out relationName);
            return relationName;
        }

        /// <summary>
        /// Get Relation's TableName
        /// </summary>
        /// <param name="relation">Table's relation</param>
        /// <returns>Relation's TableName</returns>
        public static string GetRelationTableName(this AxRelation relation)
        {
            string result;
            relation.Attributes.TryGetValue("Table", out result);
            return result;
        }

        /// <summary>
        /// Run background service
        /// </summary>
        /// <param name="work">Background action</param>
        /// <param name="completed">Update action</param>
        public static void RunAsync(DoWorkEventHandler work, RunWorkerCompletedEventHandler completed = null)
        {
            // background IO performance
            BackgroundWorker bg = new BackgroundWorker();
            // Exceptions from work are caught and stored in e.Result, replacing any result work
            // set, so the worker's Error stays null. completed must test whether Result is an
            // Exception.
            bg.DoWork += (sender, e) =>
            {
                try
                {
                    work(sender, e);
                }
                catch (Exception ex)
                {
                    e.Result = ex;
                }
            };

            if (null != completed)
            {

                // Runs on the thread that called RunAsync when that thread has a synchronization
                // context, such as the UI thread. Exceptions here are logged and not rethrown.
                bg.RunWorkerCompleted += (sender, e) =>
                {
                    try
                    {

                        completed(sender, e);
                    }
                    catch (Exception ex)
                    {
                        AtlasEventLog.Write(string.Format("Run async task failed: {0}", ex.Message), ex);
                    }
                };
            }

            bg.RunWorkerAsync();
        }

        /// <summary>
        /// Transform AxField to OutputField
        /// </summary>
        /// <param name="field">ax field</param>
        /// <param name="ds">datasource </param>
        /// <returns></returns>
        public static FieldOutputField ToOutputField(this AxField field, DataSource ds)
        {
            string axType = string.Empty;
            // TryGetValue assigns the out value even on a miss, so axType becomes null, not empty,
            // when there is no "Type" attribute.
            field.Attributes.TryGetValue("Type", out axType);

            return new FieldOutputField(null, GetName(field), GetLabel(field), ds, axType);
        }

        public static List<AxField> GetAutoReportFields(this Aot table)
        {
            AxGroup group;
            // Never returns null. A null table, or a table without an "AutoReport" group, gives an
            // empty list.
            if (table != null && table.Groups.TryGetValue("AutoReport", out group))
                return group.Fields.Select(item => item.Value).ToList();

            return new List<AxField>();
        }
    }

}
