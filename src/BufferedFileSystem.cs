/*
 * Keeps one save slot's files in memory as a dictionary from filename to text, backed by a single
 * physical file. The constructor loads that file at once. Reads, writes and deletes then touch
 * only the dictionary and raise a changed flag, and Commit writes everything back in one go. On
 * disk the pairs are stored as pretty-printed JSON, gzip-compressed and base64-encoded by
 * Compressor. A missing or unreadable file leaves the slot empty.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using UnityEngine;
using Debug = UnityEngine.Debug;

public class BufferedFileSystem
{
    private readonly IPlatformFileSystem m_FileSystem;
    private readonly string m_Filename;

    /// <summary>
    /// In-memory contents of the slot, keyed by filename; this is the copy edited between commits.
    /// </summary>
    private readonly Dictionary<string, string> m_Files = new Dictionary<string, string>();
    /// <summary>
    /// Raised by any call that alters m_Files; Commit uses it to skip writing when nothing changed.
    /// </summary>
    private bool m_HasChanges;

    public BufferedFileSystem(IPlatformFileSystem fileSystem, string filename)
    {
        m_FileSystem = fileSystem;
        m_Filename = filename;

        LogVerbose($"Loading slot '{m_Filename}'...");
        ReadFromPhysical();
        LogVerbose($"Slot '{m_Filename}' loaded with {m_Files.Count} file(s): {string.Join(", ", m_Files.Keys)}.");
    }

    public bool HasChanges => m_HasChanges;

    public IEnumerable<string> AllFiles => m_Files.Keys;

    /// <summary>
    /// Blank or whitespace names report false without a dictionary lookup.
    /// </summary>
    public bool FileExists(string filename)
    {
        return !string.IsNullOrWhiteSpace(filename) &&
                m_Files.ContainsKey(filename);
    }

    /// <summary>
    /// Returns true for any non-blank name with non-null data, even when the text matches what is
    /// stored. Only a new file or a character-by-character difference raises the changed flag, so
    /// rewriting identical text causes no commit.
    /// </summary>
    public bool WriteFile(string filename, string data)
    {
        if (!string.IsNullOrWhiteSpace(filename) && (data != null))
        {
            bool setFile;
            if (m_Files.TryGetValue(filename, out var oldData))
            {
                setFile = !data.SequenceEqual(oldData);
            }
            else
            {
                setFile = true;
            }

            if (setFile)
            {
                m_Files[filename] = data;
                m_HasChanges = true;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Only a blank name is logged as a failure; a missing file just returns false, and TryGetValue
    /// sets data to null.
    /// </summary>
    public bool ReadFile(string filename, out string data)
    {
        if (!string.IsNullOrWhiteSpace(filename))
        {
            return m_Files.TryGetValue(filename, out data);
        }

        LogVerbose($"Failed to read file {filename} from slot {m_Filename}.");

        data = null;
        return false;
    }

    /// <summary>
    /// The changed flag is raised only when a file was actually removed.
    /// </summary>
    public bool DeleteFile(string filename)
    {
        if (!string.IsNullOrWhiteSpace(filename))
        {
            var result = m_Files.Remove(filename);
            m_HasChanges |= result;
            return result;
        }

        LogVerbose($"Failed to delete file {filename} from slot {m_Filename}.");
        return false;
    }

    /// <summary>
    /// Returns true if at least one name was removed; a null array returns false.
    /// </summary>
    public bool DeleteFiles(params string[] filenames)
    {
        var result = false;

        if (filenames != null)
        {
            foreach (var filename in filenames)
            {
                result |= DeleteFile(filename);
            }
        }

        return result;
    }

    /// <summary>
    /// Marks changes even when the slot was already empty, so the next commit rewrites the physical
    /// file.
    /// </summary>
    public bool DeleteAllFiles()
    {
        LogVerbose($"Deleting all files from slot {m_Filename}...");

        m_Files.Clear();
        m_HasChanges = true;

        LogVerbose($"Deleted all files from slot {m_Filename}: {m_HasChanges}.");

        return true;
    }

    public void Commit()
    {
        if (m_HasChanges)
        {
            // The flag stays set when the write fails, so the next commit retries it.
            m_HasChanges = !WriteToPhysical();
        }
    }

    #region persistence

    [Serializable]
    private struct FileInfo
    {
        public string Filename;
        public string Data;
    }

    [Serializable]
    private struct FilesInfo
    {
        public FileInfo[] Files;
    }

    /// <summary>
    /// Flattens the dictionary into an array of filename/data pairs, the shape JsonUtility
    /// serializes.
    /// </summary>
    private FilesInfo ToFilesInfo()
    {
        foreach (var kvp in m_Files)
        {
            var filename = kvp.Key;
            var text = kvp.Value;
        }

        return new FilesInfo
        {
            Files = m_Files.Select(f => new FileInfo { Filename = f.Key, Data = f.Value }).ToArray()
        };
    }

    /// <summary>
    /// Replaces the whole dictionary with the loaded pairs, and a later duplicate filename
    /// overwrites an earlier one. A null Files array, which FromJson returns on failure, leaves
    /// m_Files untouched and returns false.
    /// </summary>
    private bool FromFilesInfo(FilesInfo filesInfo)
    {
        if (filesInfo.Files != null)
        {
            m_Files.Clear();
            foreach (var fileInfo in filesInfo.Files)
            {
                var key = fileInfo.Filename;
                var value = fileInfo.Data;
                m_Files[key] = value;
            }

            return true;
        }

        return false;
    }

    private string ToJson(FilesInfo filesInfo)
    {
        return JsonUtility.ToJson(filesInfo, true);
    }

    /// <summary>
    /// Blank text or a parse exception yields a default FilesInfo whose Files is null, which
    /// FromFilesInfo treats as a failed load.
    /// </summary>
    private FilesInfo FromJson(string json)
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(json))
            {
                return JsonUtility.FromJson<FilesInfo>(json);
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        return default(FilesInfo);
    }

    /// <summary>
    /// Returns true once the compressed text has been handed to the platform file system. Any
    /// exception is logged and reported as false, which keeps the changed flag set in Commit.
    /// </summary>
    private bool WriteToPhysical()
    {
        try
        {
            var filesInfo = ToFilesInfo();
            var json = ToJson(filesInfo);
            if (json != null)
            {
                json = Compressor.CompressString(json);
                m_FileSystem.WriteFile(m_Filename, json);
                return true;
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        return false;
    }

    private bool ReadFromPhysical()
    {
        try
        {
            if (m_FileSystem.FileExists(m_Filename))
            {
                var json = m_FileSystem.ReadFile(m_Filename);

                // Compressed text is base64 and so never begins with '{', while JSON written by
                // ToJson does; this lets uncompressed slot files still load.
                if ((json.Length > 0) && (json[0] != '{'))
                {
                    json = Compressor.DecompressString(json);
                }

                var filesInfo = FromJson(json);
                return FromFilesInfo(filesInfo);
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        // Any failure leaves the slot empty rather than partly loaded.
        m_Files.Clear();
        return false;
    }

    #endregion

    #region debug logging

    /// <summary>
    /// Calls are removed at compile time unless LOGGING is defined. The first line of text is
    /// printed after the slot tag, and the rest follows below it as detail.
    /// </summary>
    [Conditional("LOGGING")]
    private void Log(string text, UnityEngine.Object context = null)
    {
        var lines = text.Split('\n');
        var detail = string.Join("\n", lines.Skip(1));
        Debug.Log($"<color=white>[SaveSlot:<b>{m_Filename}</b>]</color> {lines[0]}\n{detail}\n\n", context);
    }

    [Conditional("VERBOSE")]
    private void LogVerbose(string text, UnityEngine.Object context = null)
    {
    }

    #endregion
}
