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
                KeyAndValue<TKey, TValue> pair = item;
                dic.Add(pair.Id, pair.productType);
            }
            return dic;
        }
    }

    // Serializable key and value pair.
    [System.Serializable]
    public class KeyAndValue<TKey, ProductType>
    {
        public TKey Id;
        public ProductType productType;

        public KeyAndValue(TKey key, ProductType value)
        {
            Id = key;
            productType = value;
        }

        public KeyAndValue(KeyValuePair<TKey, ProductType> pair)
        {
            Id = pair.Key;
            productType = pair.Value;
        }
    }
}
