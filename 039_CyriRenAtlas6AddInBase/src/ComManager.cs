/*
 * Collects COM objects and releases each one through Marshal.ReleaseComObject when disposed. Add
 * returns its argument, and AddRange feeds each element through Add. Nulls are never stored, and a
 * failed release is swallowed so the loop goes on to the next object.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace CyriRen.Atlas6.AddIn.Base
{
    /// <summary>
    /// Manages COM objects.
    /// This class is necessary to abstract away from VSTO interop assemblies that are missing in native C# VSTO add-ins.
    /// </summary>
    public class ComManager : IDisposable
    {
        /// <summary>
        /// Returns obj unchanged so a caller can register and use a COM object in one expression; a
        /// null is returned but not stored.
        /// </summary>
        public T Add<T>(T obj)
        {
            if (obj != null)
            {
                _comObjects.Add(obj);
            }
            return obj;
        }

        public void Remove(object obj)
        {
            if (_comObjects.Contains(obj))
            {
                _comObjects.Remove(obj);
            }
        }

        public void AddRange<T>(IEnumerable<T> list)
        {
            foreach (T obj in list)
            {
                Add(obj);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases only when disposing is true; the list is not cleared afterwards.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var comObject in _comObjects)
                {
                    try
                    {
                        if (comObject != null)
                        {
                            Marshal.ReleaseComObject(comObject);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Duplicates are allowed, so an object added twice is released twice.
        /// </summary>
        private readonly List<object> _comObjects = new List<object>();
    }
}
