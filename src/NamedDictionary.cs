/*
 * Maps string keys to lists of row numbers on top of DictionaryBase, casting each stored value
 * back to List<int> when it is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;


namespace DbUpdate
{
    public class NamedDictionary : DictionaryBase
    {
        public List<int> this[string key]
        {
            // A missing key gives null here rather than an exception.
            get { return (List<int>)Dictionary[key]; }
            set { Dictionary[key] = value; }
        }
        public void Add(string key, List<int> rows)
        {
            // Throws on a duplicate key, while the indexer setter replaces the existing value.
            Dictionary.Add(key, rows);
        }
        public bool Contains(string key)
        {
            return Dictionary.Contains(key);
        }
    };
}
