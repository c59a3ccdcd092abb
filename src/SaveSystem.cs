/*
 * Persists account data as JSON with Newtonsoft.Json. The accounts book lives in one file under
 * the persistent data path. SaveAccount rewrites that file whole after appending to it, while
 * LoadBook and BookExists read and test it. The string overload and LoadJsonFile work on paths the
 * caller gives.
 */
using System.IO;
using UnityEngine;
using Newtonsoft.Json;
using System.Collections.Generic;

public static class SaveSystem
{

    public static void SaveAccount(AccountData accountData)
    {
        string path = Application.persistentDataPath + "/data.book";

        AccountsBook accountsBook = new AccountsBook();
        if (File.Exists(path))
        {
            // Read-modify-write: the existing book is loaded, and the full list, including the new
            // account, is written back.
            accountsBook = LoadBook();
        }
        else
        {
            //Create new list
            accountsBook.accounts = new List<AccountData>();
        }

        //Save new account
        accountsBook.accounts.Add(accountData);

        File.WriteAllText(path, JsonConvert.SerializeObject(accountsBook));

    }

    public static void SaveAccount(string jsondata, string _path)
    {
        // Appends ".json" to the given path and overwrites any file there.
        string path = _path + ".json";
        File.WriteAllText(path, jsondata);
    }

    public static AccountsBook LoadBook()
    {
        string path = Application.persistentDataPath + "/data.book";

        if (File.Exists(path))
        {
            string json = File.ReadAllText(path);

            return JsonConvert.DeserializeObject<AccountsBook>(json);
        }
        else
        {
            Debug.Log("File not Found");

            return null;
        }
    }

    public static string LoadJsonFile(string filePath)
    {
        if (File.Exists(filePath))
        {
            return File.ReadAllText(filePath);
        }
        else
        {
            Debug.LogError("Cannot load account data!");
            // A missing file yields an empty string, whereas LoadBook yields null.
            return "";
        }
    }

    public static bool BookExists()
    {
        string path = Application.persistentDataPath + "/data.book";
        if (File.Exists(path))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

}
