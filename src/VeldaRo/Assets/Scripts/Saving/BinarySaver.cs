using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

/// <summary>
/// Stores one T per file under persistentDataPath/Saves. A missing or unreadable file loads as new
/// T().
/// </summary>
public class BinarySaver<T> where T : new()
{
    #region PRIVATE FIELDS

    private const string folderName = "Saves";
    private const string fileExtension = ".dat";

    private string fileName;
    /// <summary>
    /// Being static, the slot is shared by every BinarySaver of the same T, and each constructor
    /// resets it to slot 0.
    /// </summary>
    private static string saveSlot;

    #endregion

    #region PUBLIC METHODS 

    public BinarySaver(string fileName)
    {
        this.fileName = fileName;
        UpdateSaveSlot(0);

    }

    public void UpdateSaveSlot(int saveSlotID)
    {
        // Slot 0 uses the bare name, and other slots add a suffix: fileName "stats" with slot 3
        // gives "stats_3.dat".
        if(saveSlotID != 0)
        {
            BinarySaver<T>.saveSlot = "_" + saveSlotID.ToString();
        }
        else
        {
            BinarySaver<T>.saveSlot = "";
        }
    }

    /// <summary>
    /// Saves the current data for the specified saveSlot
    /// </summary>
    public void SaveData(T data)
    {
        var path = Path.Combine(Path.Combine(Application.persistentDataPath, folderName), fileName + BinarySaver<T>.saveSlot + fileExtension);
        BinarySaver<T>.Save(data, path);
    }

    /// <summary>
    /// Saves a back up of the data for the specified saveSlot
    /// </summary>
    public void SaveBackUpData(T data)
    {
        // Backups put "BackUp" before the slot suffix, for example "statsBackUp_3.dat".
        var path = Path.Combine(Path.Combine(Application.persistentDataPath, folderName), fileName + "BackUp" + BinarySaver<T>.saveSlot + fileExtension);
        BinarySaver<T>.Save(data, path);
    }

    private static void Save(T data, string path)
    {
        // Create a new binary format 
        BinaryFormatter formatter = new BinaryFormatter();

        try
        {
            // Create a new file stream and save to disk
            using (FileStream fs = File.Open(path, FileMode.Create))
            {
                formatter.Serialize(fs, data);
            }
        }
        catch
        {
            // Failures are only logged, and the caller is not told.
            Debug.LogError(">[" + DateTime.Now.ToLongTimeString() + "]" + "Error: Unable to save on the local machine.");
        }

    }

    /// <summary>
    /// Loads the current data for the specified saveSlot
    /// </summary>
    public T LoadData()
    {
        string[] path = GetFilePaths();
        if (path.Length > 0)
        {
            return BinarySaver<T>.Load(path[0]);
        }
        return new T();
    }

    /// <summary>
    /// Checks if the current slot's save file exists
    /// </summary>
    /// <returns></returns>
    public bool CheckSaveDataExists()
    {
        string[] files = GetFilePaths();
        if (files.Length > 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Dletes the current slot's user file
    /// </summary>
    public void DeleteUserFile()
    {
        string[] path = GetFilePaths();
        if (path.Length > 0)
        {
            File.Delete(path[0]);
        }
    }

    private static T Load(string path)
    {
        // Create a new binary format 
        BinaryFormatter formatter = new BinaryFormatter();

        try
        {
            // Open the file stream and load from disk
            using (FileStream fs = File.Open(path, FileMode.Open))
            {
                return (T)formatter.Deserialize(fs);
            }
        }
        catch
        {
            Debug.LogError(">[" + DateTime.Now.ToLongTimeString() + "]" + "Error[G002]: Unable to load from the local machine.");
            // Any read or format error yields a fresh new T() instead of throwing.
            return new T();
        }
    }

    #endregion

    #region PRIVATE METHODS
    private string[] GetFilePaths()
    {
        var path = Path.Combine(Application.persistentDataPath, folderName);
        if (!Directory.Exists(path))
            Directory.CreateDirectory(path);

        // The file name serves as the search pattern, so without wildcards in fileName the result
        // holds zero or one path.
        return Directory.GetFiles(path, fileName + BinarySaver<T>.saveSlot + fileExtension);
    }

    #endregion
}
