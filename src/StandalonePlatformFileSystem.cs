/*
 * File backend rooted at Application.persistentDataPath, which stores saves as
 * <persistentDataPath>/Saves/<slot>.slot/<saveID><extension>. The read, write, delete and copy
 * methods catch and log I/O exceptions instead of throwing. As a result, callers see a null from
 * ReadFile, or no effect, when an operation fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class StandalonePlatformFileSystem : IPlatformFileSystem
{
    private static string PersistentDataPath
    {
        get { return Application.persistentDataPath; }
    }

    public string GetBaseDirectory()
    {
        return Path.Combine(PersistentDataPath, "Saves");
    }

    /// <summary>
    /// Example: slot "0" gives .../Saves/0.slot, which GetFilename uses as a directory rather than
    /// a file.
    /// </summary>
    public string GetSlotFilename(string slotID)
    {
        return Path.Combine(GetBaseDirectory(), slotID + ".slot");
    }

    public bool FileExists(string path)
    {
        return File.Exists(path);
    }

    public string GetFilename(string slotID, string saveID, string extension)
    {
        // Example: slot "1", save "profile" and extension ".json" give
        // .../Saves/1.slot/profile.json.
        return Path.Combine(GetSlotFilename(slotID), saveID + extension);
    }

    /// <summary>
    /// CreateDirectory also creates missing parent folders; a failure logs only the exception
    /// message.
    /// </summary>
    public void EnsureDirectory(string directory)
    {
        if (!Directory.Exists(directory))
        {
            try
            {
                Directory.CreateDirectory(directory);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }
    }

    public bool DirectoryExists(string directory)
    {
        return Directory.Exists(directory);
    }

    public IEnumerable<string> EnumerateFilesInDirectory(string directory)
    {
        // Enumeration is lazy, and a missing directory throws here, because these two methods
        // catch nothing.
        return Directory.EnumerateFiles(directory);
    }

    public IEnumerable<string> EnumerateFilesInDirectoryWithExtension(string directory, string ext)
    {
        // The extension becomes the pattern "*" + ext; for example, ".sav" gives "*.sav".
        return Directory.EnumerateFiles(directory, "*" + ext);
    }

    public void WriteFile(string filename, string text)
    {
        try
        {
            // WriteAllText replaces any existing file but does not create folders, so the
            // directory must exist first; EnsureDirectory creates it.
            File.WriteAllText(filename, text);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Returns null both for a missing file and for a read error.
    /// </summary>
    public string ReadFile(string filename)
    {
        if (File.Exists(filename))
        {
            try
            {
                return File.ReadAllText(filename);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        return null;
    }

    public void DeleteFile(string filename)
    {
        if (File.Exists(filename))
        {
            try
            {
                File.Delete(filename);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public void CopyFile(string srcFilename, string destFilename)
    {
        if (File.Exists(srcFilename))
        {
            try
            {
                // Passing true overwrites an existing destination; a missing source does nothing.
                File.Copy(srcFilename, destFilename, true);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
