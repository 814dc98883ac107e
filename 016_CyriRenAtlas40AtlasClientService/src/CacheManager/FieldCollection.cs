/*
 * A list of field descriptions that can also find a field by its name or its column name, ignoring
 * case.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyriRen.Atlas40.AtlasClientServiceLibrary.CacheManager
{
    public class FieldCollection : List<FieldDescription>
    {
        private Dictionary<string, FieldDescription> _lookupByName;

        public FieldDescription FindByName(string name)
        {
            // The lookup is built from the current items on the first call and kept, so fields
            // added later are not in it; duplicate names make ToDictionary throw, and an unknown
            // name throws KeyNotFoundException.
            if (_lookupByName == null) _lookupByName = this.ToDictionary(f => f.Name,StringComparer.InvariantCultureIgnoreCase);
            return _lookupByName[name];
        }

        private Dictionary<string, FieldDescription> _lookupByDbName;

        public FieldDescription FindByDbName(string name)
        {
            if (_lookupByDbName == null) _lookupByDbName = this.ToDictionary(f => f.DbName, StringComparer.InvariantCultureIgnoreCase);
            return _lookupByDbName[name];
        }
    }
}
