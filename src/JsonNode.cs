/*
 * Wraps the object tree returned by MiniJSON.Json.Deserialize for path-style access. Indexers and
 * enumeration wrap each child in a new JsonNode. GetInt, GetString and Get<T> convert the leaf.
 * The indexers throw when the wrapped object is not a list or dictionary as required.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class JsonNode : IEnumerable<JsonNode>, IDisposable
{
    public object obj;

    public JsonNode(object obj)
    {
        this.obj = obj;
    }

    public void Dispose()
    {
        // This only drops the reference. Child nodes already handed out keep their own.
        obj = null;
    }

    public static JsonNode Parse(string json)
    {
        return new JsonNode(MiniJSON.Json.Deserialize(json));
    }

    public JsonNode this[int i]
    {
        get
        {
            if (obj is IList list)
            {
                return new JsonNode(list[i]);
            }
            throw new Exception("Object is not IList : " + obj.GetType().ToString());
        }
    }

    public JsonNode this[string key]
    {
        get
        {
            if (obj is IDictionary dictionary)
            {
                return new JsonNode(dictionary[key]);
            }
            throw new Exception("Object is not IDictionary : " + obj.GetType().ToString());
        }
    }

    public int Count
    {
        get
        {
            if (obj is IList list)
            {
                return list.Count;
            }
            if (obj is IDictionary dictionary)
            {
                return dictionary.Count;
            }
            // Scalars and null report 0.
            return 0;
        }
    }

    public T Get<T>()
    {
        // A plain cast, so a type mismatch throws InvalidCastException.
        return (T)obj;
    }

    public int GetInt()
    {
        if (obj == null)
        {
            return 0;
        }
        // Parses the text form, so "42" gives 42 and a non-integer text throws FormatException.
        // Null gives 0.
        return int.Parse(obj.ToString());
    }

    public string GetString()
    {
        if (obj == null)
        {
            return null;
        }
        return obj.ToString();
    }

    public bool IsNull()
    {
        return obj == null;
    }

    public IEnumerator<JsonNode> GetEnumerator()
    {
        if (obj is IList list)
        {
            foreach (object item in list)
            {
                yield return new JsonNode(item);
            }
        }
        else if (obj is IDictionary dictionary)
        {
            // Enumerating a non-generic IDictionary yields DictionaryEntry items. Each node
            // therefore wraps a key/value entry, not just the value.
            foreach (object entry in dictionary)
            {
                yield return new JsonNode(entry);
            }
        }
        else
        {
            // For a scalar or null, enumeration yields one null element instead of nothing.
            yield return null;
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
