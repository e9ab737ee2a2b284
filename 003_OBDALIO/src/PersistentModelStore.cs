/*
 * Copies FBX files into an "FBX" folder under Unity's persistent data path and imports the FBX
 * files found there back into GameObjects. Saving and loading both get the folder from
 * GetStoragePath, which creates it on first use. A saved copy keeps only the source file name, so
 * a later file with the same name replaces the earlier copy.
 */
using OBDALIO.Unity.SDK.Autodesk;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class PersistentModelStore
{
    private static readonly string _storagePath = Path.Combine(Application.persistentDataPath, "FBX");

    public static string GetStoragePath()
    {
        if (!Directory.Exists(_storagePath))
        {
            Directory.CreateDirectory(_storagePath);
        }
        return _storagePath;
    }

    public static string SaveFbx(string sourcePath)
    {
        if (string.IsNullOrEmpty(sourcePath) || !File.Exists(sourcePath))
        {
            Debug.LogError("Invalid FBX path: " + sourcePath);
            // Returns null instead of throwing when the path is empty or the file does not exist.
            return null;
        }

        string fileName = Path.GetFileName(sourcePath);
        string destinationPath = Path.Combine(GetStoragePath(), fileName);

        File.Copy(sourcePath, destinationPath, overwrite: true);
        return destinationPath;
    }

    public static GameObject[] LoadAllFbxModels(AutodeskFBXImporter importer = null)
    {
        // Creates a default importer when the caller passes none.
        importer = importer ?? new AutodeskFBXImporter();
        var path = GetStoragePath();

        if (!Directory.Exists(path))
        {
            return Array.Empty<GameObject>();
        }

        var files = Directory.GetFiles(path, "*.fbx", SearchOption.TopDirectoryOnly);
        var results = new List<GameObject>();

        foreach (var file in files)
        {
            // Catching here lets one bad file be logged and skipped while the rest still load.
            try
            {
                var model = importer.ImportFbx(file);
                // Null results are left out, so the array can be shorter than the file count.
                if (model != null)
                {
                    results.Add(model);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("Failed to load FBX: " + file + "\n" + ex.Message);
            }
        }

        return results.ToArray();
    }    
}
