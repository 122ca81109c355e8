/*
 * Keeps a static two-way map between objects and integer IDs: s_objectList turns an ID into its
 * object, and s_objectDirectionary turns an object back into its ID. After ClearAll, slot 0 holds
 * null, so saved objects get IDs from 1 up and SaveObject(null) gives 0.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace LuaPerfect
{
    public class ObjectCache
    {
        public static List<object> s_objectList = new List<object>();
        public static Dictionary<object, int> s_objectDirectionary = new Dictionary<object, int>();

        static ObjectCache()
        {
            ClearAll();
        }

        public static int SaveObject(object obj)
        {
            if (obj == null)
                return 0;

            int objectID = -1;
            // Saving an object again returns its first ID; equality follows the dictionary's
            // default comparer.
            if (s_objectDirectionary.TryGetValue(obj, out objectID))
                return objectID;

            // The new ID is the list index the object is about to take; for example, the first
            // save after ClearAll gives 1.
            objectID = s_objectList.Count;
            s_objectList.Add(obj);
            s_objectDirectionary[obj] = objectID;
            return objectID;
        }

        public static object GetObject(int objectID)
        {
            // Negative or too-large IDs give null, the same result as ID 0.
            if (objectID >= 0 && objectID < s_objectList.Count)
                return s_objectList[objectID];
            return null;
        }

        public static void ClearAll()
        {
            s_objectList.Clear();
            s_objectDirectionary.Clear();
            s_objectList.Add(null);
        }
    }

    public class ObjectRef
    {
        public int objectID;

        public ObjectRef(int objectID)
        {
            this.objectID = objectID;
        }
    }

    public class ClassInfoItem
    {
        public string fullName;
        public string fullName2;
        public List<FieldInfo> fields;
        public List<PropertyInfo> properties;
    }
}
