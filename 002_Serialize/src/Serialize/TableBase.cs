/*
 * Lets Unity serialize key/value pairs as a list in the Inspector while code reads them as a
 * Dictionary. Only the list is serialized. The dictionary is built from it on the first GetTable
 * call and then cached, so changes made to the list after that call do not show up in the table.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Serialize
{
    // Serializable list that can be read as a dictionary.
    [System.Serializable]
    public class TableBase<TKey, TValue, Type> where Type : KeyAndValue<TKey, TValue>
    {
        [SerializeField]
        private List<Type> list;
        private Dictionary<TKey, TValue> table;

        public Dictionary<TKey, TValue> GetTable()
        {
            if (table == null)
            {
                // Dictionary.Add throws ArgumentException when two entries share an Id.
                table = ConvertListToDictionary(list);
            }
            return table;
        }

        public List<Type> GetList()
        {
            return list;
        }

        private static Dictionary<TKey, TValue> ConvertListToDictionary(List<Type> list)
        {
            Dictionary<TKey, TValue> dic = new Dictionary<TKey, TValue>();
            foreach (Type item in list)
            {
                dic.Add(item.Id, item.productType);
            }
            return dic;
        }
    }

    // Serializable key and value pair.
    [System.Serializable]
    public class KeyAndValue<TKey, TValue>
    {
        /// <summary>
        /// The fields keep the names Id and productType whatever TKey and TValue are, and the table
        /// conversion reads them by these names.
        /// </summary>
        public TKey Id;
        public TValue productType;

        public KeyAndValue(TKey key, TValue value)
        {
            Id = key;
            productType = value;
        }

        public KeyAndValue(KeyValuePair<TKey, TValue> pair)
        {
            Id = pair.Key;
            productType = pair.Value;
        }
    }
}
