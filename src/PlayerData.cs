/*
 * Stores the player's unlocked categories and per-level best scores in a binary file under the
 * given directory, loading it on construction. Categories are kept as MD5 hex digests of the
 * device identifier, salt and category name, so a stored digest only matches on the device that
 * produced it. Any change that alters the data is saved at once. When no file exists, the default
 * category is unlocked, which also creates the file.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System.Security.Cryptography;
using System.Text;

[System.Serializable]
public class PlayerData {
    private string filePath = "";

    List<string> unlockedCategories = new List<string>();
    /// <summary>
    /// Maps each level name to its lowest recorded score; a lower score counts as better.
    /// </summary>
    Dictionary<string, int> completedLevels = new Dictionary<string, int>();

    string salt = "SALT_PLACEHOLDER";

    public PlayerData(string path) {
        filePath = path + "/pdata.bin";
        Load();
    }

    public void UnlockCategory(string cat) {
        var hash = HashedCategory(cat);
        if (!unlockedCategories.Contains(hash)) {
            unlockedCategories.Add(hash);
            Save();
        }
    }

    string HashedCategory(string cat) {
        return MD5(SystemInfo.deviceUniqueIdentifier + salt + cat);
    }

    /// <summary>
    /// -1 marks a level with no recorded score.
    /// </summary>
    public int GetBestScore(string levelName) {
        if (completedLevels.ContainsKey(levelName))
            return completedLevels[levelName];
        return -1;
    }

    public void SetBestScore(string levelName, int score) {
        if (!completedLevels.ContainsKey(levelName)) {
            completedLevels.Add(levelName, score);
            Save();
        } else if (completedLevels[levelName] > score) {
            completedLevels[levelName] = score;
            Save();
        }
    }

    public bool IsCategoryUnlocked(string cat) {
        // The default category counts as unlocked even without a stored digest.
        if (cat == "Alto Galaxy")
            return true;

        return unlockedCategories.Contains(HashedCategory(cat));
    }

    public int TotalCompletedLevels() {
        return completedLevels.Count;
    }

    public void Save() {
        // Layout: the category count, then each digest as a length-prefixed string, then the level
        // count, then name and Int32 score pairs. Load reads them back in this exact order.
        FileStream file = File.Open(filePath, FileMode.OpenOrCreate);
        BinaryWriter writer = new BinaryWriter(file);
        writer.Write(unlockedCategories.Count);
        foreach (var cat in unlockedCategories) {
            writer.Write(cat);
        }
        writer.Write(completedLevels.Count);
        foreach (var pair in completedLevels) {
            writer.Write(pair.Key);
            writer.Write(pair.Value);
        }
        writer.Close();
    }

    public void Load() {
        if (File.Exists(filePath)) {
            FileStream file = File.Open(filePath, FileMode.Open);
            // Disposing the reader closes the file also when a truncated or corrupt file throws.
            using BinaryReader reader = new BinaryReader(file);
            // Data is read into new collections and assigned only after every read succeeds, so a
            // failed read leaves the current state unchanged.
            var categories = new List<string>();
            var levels = new Dictionary<string, int>();
            int categoryCount = reader.ReadInt32();
            for (int i = 0; i < categoryCount; i++) {
                categories.Add(reader.ReadString());
            }
            int levelCount = reader.ReadInt32();
            for (int i = 0; i < levelCount; i++) {
                string key = reader.ReadString();
                levels[key] = reader.ReadInt32();
            }
            reader.Close();

            unlockedCategories = categories;
            completedLevels = levels;
            return;
        }

        // Unlocking the default category calls Save, so a fresh install writes its file here.
        UnlockCategory("Alto Galaxy");
    }

    public void PrintCompleted() {
        foreach (var pair in completedLevels) {
            Debug.Log("Level: " + pair.Key + ", steps: " + pair.Value);
        }
    }

    public string MD5(string strToEncrypt) {
        UTF8Encoding ue = new UTF8Encoding();
        byte[] bytes = ue.GetBytes(strToEncrypt);

        // encrypt bytes
        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        byte[] hashBytes = md5.ComputeHash(bytes);

        // Convert the encrypted bytes back to a string (base 16)
        string hashString = "";

        for (int i = 0; i < hashBytes.Length; i++) {
            // Each byte becomes two lowercase hex digits, so 0x0A gives "0a", and 16 bytes give a
            // 32-character string.
            hashString += System.Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
        }

        return hashString.PadLeft(32, '0');
    }
}
