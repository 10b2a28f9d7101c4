/*
 * Stores per-object metrics: Data holds a value, its min and max and a color. The node and arc
 * subclasses each keep a dictionary from their own Key enum to Data, filled by AddMetric from
 * string names.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public abstract class Metrics : MonoBehaviour
{
    public class Data
    {
        public float value;
        public float min;
        public float max;
        public Color color;
    }

    public abstract void AddMetric(string key, Data data);
}

public class NodeMetrics : Metrics
{
    public enum Key
    {
        NONE = 0,
        ENTROPY = 1,
        BINARY_ENTROPY = 2,
        NORMALIZED_ENTROPY = 3,
        REFERENCE_PROB = 4,
        MEAN = 5,
        NORMALIZED_MEAN = 6,
        NODE_FORCE = 7,
        TARGET_MUTUAL_INFO = 8,
        TARGET_BINARY_MUTUAL_INFO = 9
    }

    public Dictionary<Key, Data> values = new Dictionary<Key, Data>();

    public override void AddMetric(string key, Metrics.Data data)
    {
        try
        {
            // Enum.Parse is case-sensitive and also accepts numeric strings, so "3" maps to
            // NORMALIZED_ENTROPY.
            Key enum_key = (Key)Enum.Parse(typeof(Key), key);
            values.Add(enum_key, data);
        }
        catch (Exception)
        {
            Debug.LogErrorFormat(
                "Invalid key '{0}' not defined in NodeMetrics.Key", key);
        }
    }

}

public class ArcMetrics : Metrics
{
    public enum Key {
        /// <summary>
        /// Values are implicit from 0, so NO_ARC is 0 and PEARSON_CORRELATION is 6.
        /// </summary>
        NO_ARC,
        NONE,
        CONTRADICTION,
        KULLBACK_LEIBLER,
        MUTUAL_INFO,
        NORMALIZED_MUTUAL_INFO,
        PEARSON_CORRELATION
    }

    public Dictionary<Key, Data> values = new Dictionary<Key, Data>();

    public override void AddMetric(string key, Metrics.Data data)
    {
        try 
        {
            Key enum_key = (Key)Enum.Parse(typeof(Key), key);
            // A repeated key makes Add throw; it is caught and logged like an unknown name, and
            // the first entry stays.
            values.Add(enum_key, data);
        }
        catch (Exception) {
            Debug.LogErrorFormat(
                "Invalid key '{0}' not defined in ArcMetrics.Key", key);
        }
    }
}
