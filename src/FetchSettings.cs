/*
 * Singleton FetchService for the JSON settings file. Parse stores the MiniJSON tree and raises
 * SettingsChangedEvent, which other FetchService instances and the ad components use to re-read
 * values. GetSetting walks a key path through nested dictionaries and turns JSON numbers into the
 * requested numeric type. The dictionary and list getters build on it and convert each element the
 * same way. A getter returns its default when the tree, the path or a type does not fit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FetchSettings : FetchService {

    public delegate void SettingsChangedDelegate();
    /// <summary>
    /// Starts with an empty delegate so raising it never needs a null check.
    /// </summary>
    public static SettingsChangedDelegate SettingsChangedEvent = delegate{};

    static FetchSettings myInstance;

    Dictionary<string, object> downloadedJson;

    protected override string BaseKeyString()
    {
        return "FetchSettings";
    }

    protected override string RemoteFile()
    {
        return "settings.txt";
    }
    
    protected override string ResourcesPath()
    {
        return "settings";
    }

    protected override string LocalCacheFile()
    {
        return "settings.txt";
    }

    public static FetchSettings GetInstance
    {
        get
        {
            return myInstance;
        }
    }

    protected override void Awake()
    {
        if (myInstance != null)
        {
            // A second copy is destroyed before base.Awake, so it never parses or replaces the
            // instance; the first one survives scene loads.
            GameObject.Destroy(gameObject);
            return;
        }
        myInstance = this;
        GameObject.DontDestroyOnLoad(gameObject);
        base.Awake();
    }

    protected override void Parse(string contents)
    {
        // A body that is not a JSON object leaves downloadedJson null, so every getter then
        // returns its default.
        downloadedJson = MiniJSON.Json.Deserialize(contents) as Dictionary<string, object>;
        SettingsChangedEvent();
    }

    /// <summary>
    /// Example: GetSetting&lt;float&gt;(3f, "MessagingTimeout") on {"MessagingTimeout": 5} finds a
    /// long, which is not a float, so NumberConverter converts it. A missing key, a non-dictionary
    /// midway along the path or a failed conversion gives 3.
    /// </summary>
    public T GetSetting<T>(T defaultValue, params string[] keyPath)
    {
        if (downloadedJson == null || keyPath == null || keyPath.Length == 0)
        {
            return defaultValue;
        }

        bool isNumericBacked = NumberConverter.IsNumeric(typeof(T));
        var curDict = downloadedJson;
        for (int i = 0; i < keyPath.Length; ++i)
        {
            object value;
            if (!curDict.TryGetValue(keyPath[i], out value))
            {
                return defaultValue;
            }

            if (i == keyPath.Length - 1)
            {
                //the end
                if (value is T)
                {
                    return (T)value;
                }

                if (isNumericBacked)
                {
                    if (value is long || value is double)
                    {
                        object convert = NumberConverter.Convert(value, typeof(T));
                        if (convert != null)
                        {
                            return (T)convert;
                        }
                    }
                }
            }
            else
            {
                //intermediates must be dictionaries
                if (value is Dictionary<string, object>)
                {
                    curDict = (Dictionary<string, object>)value;
                }
                else
                {
                    return defaultValue;
                }
            }
        }

        return defaultValue;
    }

    /// <summary>
    /// All or nothing: one value that is null, or neither T nor convertible, returns defaultValue
    /// rather than a partial dictionary. Example: {"a":1,"b":"x"} read as int gives the default.
    /// </summary>
    public Dictionary<string, T> GetDictionarySetting<T>(Dictionary<string, T> defaultValue, params string[] keyPath)
    {
        var dictToConvert = GetSetting<Dictionary<string, object>>(null, keyPath);
        if (dictToConvert == null)
        {
            return defaultValue;
        }

        bool isNumericBacked = NumberConverter.IsNumeric(typeof(T));
        var newDict = new Dictionary<string, T>(dictToConvert.Count);
        foreach (var pair in dictToConvert)
        {
            var value = pair.Value;

            object convertedValue = null;
            if (value is T)
            {
                //direct cast is fine
                convertedValue = value;
            }
            else if (isNumericBacked)
            {
                //we are a numeric, there's a chance we could need to convert their type.
                if (value is long || value is double)
                {
                    //the JSON parser gives numbers as longs or doubles depending on if there is a decimal
                    object convert = NumberConverter.Convert(value, typeof(T));
                    if (convert != null)
                    {
                        convertedValue = (T)convert;
                    }
                }
            }

            if (convertedValue != null)
            {
                newDict.Add(pair.Key, (T)convertedValue);
            }
            else
            {
                //type mismatch... return
                return defaultValue;
            }
        }
        return newDict;
    }

    /// <summary>
    /// Same all-or-nothing rule for each element; the elements keep their order.
    /// </summary>
    public List<T> GetListSetting<T>(List<T> defaultValue, params string[] keyPath)
    {
        var listToConvert = GetSetting<List<object>>(null, keyPath);
        if (listToConvert == null)
        {
            return defaultValue;
        }

        bool isNumericBacked = NumberConverter.IsNumeric(typeof(T));
        var newList = new List<T>(listToConvert.Count);
        foreach (var value in listToConvert)
        {
            object convertedValue = null;
            if (value is T)
            {
                //direct cast is fine
                convertedValue = value;
            }
            else if (isNumericBacked)
            {
                //we are a numeric, there's a chance we could need to convert their type.
                if (value is long || value is double)
                {
                    //the JSON parser gives numbers as longs or doubles depending on if there is a decimal
                    object convert = NumberConverter.Convert(value, typeof(T));
                    if (convert != null)
                    {
                        convertedValue = (T)convert;
                    }
                }
            }

            if (convertedValue != null)
            {
                newList.Add((T)convertedValue);
            }
            else
            {
                //type mismatch... return
                return defaultValue;
            }
        }
        return newList;
    }
}
