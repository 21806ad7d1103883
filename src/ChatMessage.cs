/*
 * Holds one chat message with sender fields and a list of named parameters, each mapping a key to
 * one or more string values.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ChatMessage
{
    public int Race = 0;
    public int Level = 0;

    public string Name;
    public uint Timestamp;
    public uint PlayerID;
    public string Pfid;
    public string msg;

    /// <summary>
    /// A list rather than a dictionary, so a key may appear more than once; lookups return only the
    /// first match.
    /// </summary>
    public List<KeyValuePair<string, string[]>> param = new List<KeyValuePair<string, string[]>>();

    public ChatMessage()
    {

    }
    public void Add(string _param, string _value)
    {
        param.Add(new KeyValuePair<string, string[]>(_param, new string[] { _value }));
    }
    public void Add(string _param, string[] _value)
    {
        param.Add(new KeyValuePair<string, string[]>(_param, _value));
    }
    // パロメータが存在するか
    public bool Contains(string _param)
    {
        if (param == null)
            return false;
        // Find returns a default pair with a null key on a miss, so comparing keys tells a hit
        // from a miss.
        KeyValuePair<string, string[]> m = param.Find((a) => a.Key == _param);
        return m.Key == _param;
    }

    // 複数のパロメータ返し
    public string[] Get(string _param)
    {
        if (param == null)
            return new string[0];
        KeyValuePair<string, string[]> m = param.Find((a) => a.Key == _param);
        if (m.Key == _param)
            return m.Value;
        return new string[0];
    }

    // 1つ目のパロメータ値を返す
    public string Get1st(string _param)
    {
        if (param == null)
            return null;
        KeyValuePair<string, string[]> m = param.Find((a) => a.Key == _param);
        // Returns only the first value of the first matching entry.
        if (m.Key == _param)
            return m.Value[0];
        return null;
    }

};
