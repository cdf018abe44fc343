/*
 * Tracks which numbered entries are active for each character in a static dictionary, and saves it
 * in PlayerPrefs under "SUBSTORY_LIST" as an AesEncryptor-encrypted string. In the saved form each
 * character is one JSON object with its numbers joined by commas, and the objects are separated by
 * '|'. Awake decrypts and parses this string into the dictionary. Each SetActive call changes one
 * entry and rewrites the whole encrypted string.
 */
using UnityEngine;
using AvoEx;
using System.Collections.Generic;

public class SubStory : MonoBehaviour
{
    /// <summary>
    /// Because the dictionary is static, its contents outlive scene loads and are shared by every
    /// controller; parsing in Awake adds to it, and numbers already present are skipped.
    /// </summary>
    public static Dictionary<string, List<int>> substoryDic = new Dictionary<string, List<int>>();
}

public class SubStoryController : MonoBehaviour
{
    /// <summary>
    /// The fields are public so that JsonUtility can fill them; wasuList is a comma-joined string,
    /// not an array.
    /// </summary>
    public class SubStoryItem
    {
        public string character;
        public string wasuList;
    }

    void Awake()
    {
        var encryptedText = PlayerPrefs.GetString("SUBSTORY_LIST");
        if (encryptedText == null || encryptedText.Length == 0)
        {
            return;
        }

        var data = AesEncryptor.DecryptString(encryptedText);
        // Parsing goes through SetActive, so while loading, the whole list is encrypted and saved
        // again once for each number.
        ParseAndSetData(data);
    }

    public void ParseAndSetData(string data)
    {
        var strings = data.Split('|');
        foreach (var dataItem in strings)
        {
            if (dataItem == null || dataItem.Length == 0)
            {
                continue;
            }
            var item = JsonUtility.FromJson<SubStoryItem>(dataItem);
            // The trailing comma written by GetSubStoryListByString leaves an empty last part,
            // which the check below skips.
            var wasus = item.wasuList.Split(',');
            foreach (var wasu in wasus)
            {
                if (wasu == null || wasu.Length == 0)
                {
                    continue;
                }
                // int.Parse throws when a part is not a number.
                SetActive(item.character, int.Parse(wasu), true);
            }
        }
    }

    public void SetActive(string character, int wasu, bool active)
    {
        if (active)
        {
            AddSubstory(character, wasu);
            PlayerPrefs.SetString("SUBSTORY_LIST", AesEncryptor.Encrypt(GetSubStoryListByString()));
        }
        else
        {
            RemoveSubstory(character, wasu);
            PlayerPrefs.SetString("SUBSTORY_LIST", AesEncryptor.Encrypt(GetSubStoryListByString()));
        }
    }

    private void AddSubstory(string character, int wasu)
    {
        // Adding a number a character already has changes nothing.
        if (SubStory.substoryDic.ContainsKey(character) == true)
        {
            if (SubStory.substoryDic[character].Contains(wasu) == false)
            {
                SubStory.substoryDic[character].Add(wasu);
            }
        }
        else
        {
            var substoryList = new List<int>();
            substoryList.Add(wasu);
            SubStory.substoryDic.Add(character, substoryList);
        }
    }

    private void RemoveSubstory(string character, int wasu)
    {
        if (SubStory.substoryDic.ContainsKey(character) == true)
        {
            if (SubStory.substoryDic[character].Contains(wasu) == true)
            {
                SubStory.substoryDic[character].Remove(wasu);
                // A character with no numbers left is removed, so it is not written out.
                if (SubStory.substoryDic[character].Count == 0)
                {
                    SubStory.substoryDic.Remove(character);
                }
            }
        }
    }

    public string GetSubStoryListByString()
    {
        var data = string.Empty;
        if (SubStory.substoryDic == null)
        {
            return data;
        }

        foreach (var pair in SubStory.substoryDic)
        {
            var wasuString = string.Empty;
            foreach (var wasu in pair.Value)
            {
                wasuString += wasu + ",";
            }

            // Example: character "A" with 1 and 3 becomes {"character":"A","wasuList":"1,3,"}
            // followed by '|'.
            data += "{\"character\":\"" + pair.Key +"\",\"wasuList\":\"" + wasuString + "\"}" + "|";
        }

        return data;
    }

    public bool CheckActive(string character, int wasu)
    {
        if (SubStory.substoryDic.ContainsKey(character) == true)
        {
            if (SubStory.substoryDic[character].Contains(wasu) == true)
            {
                return true;
            }
        }

        return false;
    }
}
