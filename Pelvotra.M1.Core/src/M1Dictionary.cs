/*
 * Extends Dictionary with AddOrUpdate, which inserts a missing key and overwrites an existing one
 * instead of throwing on duplicates.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Pelvotra.M1.Core
{
    public class M1Dictionary<T_Key, T_Value> : Dictionary<T_Key, T_Value>
    {

        public M1Dictionary()
            : base()
        {

        }

        /// <summary>
        /// A null k throws from ContainsKey.
        /// </summary>
        public void AddOrUpdate(T_Key k, T_Value v)
        {
            Boolean containsKey = base.ContainsKey(k);

            if (!containsKey)
                base.Add(k, v);

            else
                base[k] = v;
        }
    }
}
