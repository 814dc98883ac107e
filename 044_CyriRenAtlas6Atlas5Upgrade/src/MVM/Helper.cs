using DocumentFormat.OpenXml;
using System;
using System.Collections.Generic;
using System.Linq;

using System.Xml.Linq;

namespace CyriRen.Atlas6.Atlas5Upgrade.MVM
{
    public static class Helper
    {
        /// <summary>
        /// Acquire value `T6` from `T5` by enum name
        /// </summary>
        public static T6 UpgradeEnum<T5,T6>(this T5 type)
        {
            // Maps by member name, so a T5 value whose name does not exist in T6 throws.
            return (T6)Enum.Parse(typeof(T6), type.ToString());
        }
        
        /// <summary>
        /// Copy a dictionary data from one instance to another 
        /// </summary>
        public static void Copy<TKey5, TKey6, TValue>(Dictionary<TKey5, TValue> source, Dictionary<TKey6, TValue> target, TKey5[] keys5, TKey6[] keys6)
        {
            // Keys are paired by position: keys5[i] is copied to keys6[i].
            if (keys5.Length != keys6.Length)
            {
                throw new Exception("Expected 1-to-1 dictionary key pairs");
            }
            
            for (var i = 0; i < keys5.Length; i++)
            {
                var from = keys5[i];
                var to = keys6[i];
                // Missing source keys are skipped, and existing target values are overwritten.
                if (source.ContainsKey(from))
                {
                    target[to] = source[from];
                }
            }
        }

        /// <summary>
        /// Copy a dictionary data from one instance to another with same key
        /// </summary>
        public static void Copy(Dictionary<string, string> source, Dictionary<string, string> target, params string[] keys)
        {
            foreach (var key in keys)
            {
                if (source.ContainsKey(key))
                {
                    target[key] = source[key];
                }
            }
        }

        /// <summary>
        /// Execute something if the key exist
        /// </summary>
        public static void TryGet<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, Action<TValue> keyExist)
        {
            if (dict.ContainsKey(key))
            {
                keyExist(dict[key]);
            }
        }

        /// <summary>
        /// Reads the stream to its end and leaves its position there; callers that reuse it must
        /// rewind.
        /// </summary>
        public static bool IsValidXml (System.IO.Stream stream)
        {
            try
            {
                XDocument.Load(stream);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
