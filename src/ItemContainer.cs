/*
 * Wraps the song list in a struct because Unity's JsonUtility cannot serialize a dictionary or a
 * bare list. JsonEncode writes the dictionary's values, and JsonDecode rebuilds a dictionary keyed
 * by each Item's path.
 */
using System.Collections.Generic;
using UnityEngine;

public struct ItemContainer
{
    public List<Item> songs;
    public ItemContainer(List<Item> _dataList)
    {
        songs = _dataList;
    }

    public static string JsonEncode(Dictionary<string, Item> songList)
    {

        List<Item> _data = new List<Item>();
        foreach (Item s in songList.Values)
        {
            _data.Add(s);
        }
        ItemContainer _dataWrapper = new ItemContainer(_data);
        return JsonUtility.ToJson(_dataWrapper);
    }
    public static Dictionary<string, Item> JsonDecode(string json)
    {
        Dictionary<string, Item> dict = new Dictionary<string, Item>();
        ItemContainer _dataWrapper = JsonUtility.FromJson<ItemContainer>(json);
        if (_dataWrapper.songs != null)
            foreach (Item s in _dataWrapper.songs)
            {
                // A path repeated in the JSON makes Add throw.
                dict.Add(s.path, s);
            }
        return dict;
    }
}
