/*
 * Gives static, slot-numbered access to save data across a fixed number of slots. Each slot is a
 * BufferedFileSystem over one file from the standalone platform file system. Writes and deletes go
 * to the in-memory slot and raise Changed, and Commit raises Committing before flushing every slot
 * with pending changes. The static constructor sets everything up on first use; when no slot files
 * exist yet, it imports a demo slot and older per-directory saves.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

public static class SaveSlots
{
    private const int ms_NumSlots = 3;

    private static readonly IPlatformFileSystem ms_PlatformFileSystem;
    private static readonly BufferedFileSystem[] ms_Slots;

    static SaveSlots()
    {
        // Empty handlers let Changed() and Committing() be invoked without null checks.
        Changed = delegate { };
        Committing = delegate { };

        ms_PlatformFileSystem = new StandalonePlatformFileSystem();

        ms_PlatformFileSystem.EnsureDirectory(Directory);

        bool anySlotsPresent = AnySlotsPresent();

        // The demo file is copied into slot 0's file before the slots load, so slot 0 starts with
        // its contents.
        if (!anySlotsPresent)
        {
            SaveSlotsImporter.ImportDemoSlot(ms_PlatformFileSystem);
        }

        ms_Slots = new BufferedFileSystem[ms_NumSlots];
        for (int slotIndex = 0; slotIndex < ms_Slots.Length; ++slotIndex)
        {
            string slotName = GetSlotName(slotIndex);
            string slotFilename = ms_PlatformFileSystem.GetSlotFilename(slotName);
            ms_Slots[slotIndex] = new BufferedFileSystem(ms_PlatformFileSystem, slotFilename);
        }

        // Old saves are imported only after ms_Slots is filled, because the importer writes and
        // commits through SaveSlots itself.
        if (!anySlotsPresent)
        {
            SaveSlotsImporter.ImportOldSlots(ms_PlatformFileSystem);
        }
    }

    public static bool AnySlotsPresent()
    {
        for (int slotIndex = 0; slotIndex < ms_NumSlots; ++slotIndex)
        {
            if (IsSlotPresent(slotIndex))
            {
                return true;
            }
        }

        return false;
    }

    public static bool IsSlotPresent(int slotID)
    {
        string slotName = GetSlotName(slotID);
        string slotFilename = ms_PlatformFileSystem.GetSlotFilename(slotName);
        return ms_PlatformFileSystem.FileExists(slotFilename);
    }

    public static string Directory
    {
        get { return ms_PlatformFileSystem.GetBaseDirectory(); }
    }

    public static bool HasChanges
    {
        get
        {
            return ms_Slots.Any(slot => slot?.HasChanges ?? false);
        }
    }

    /// <summary>
    /// Committing is raised before flushing, so writes made by its handlers are saved in the same
    /// commit. Each slot then writes only if its own flag is set.
    /// </summary>
    public static void Commit()
    {
        if (HasChanges)
        {
            OnCommitting();

            foreach (var slot in ms_Slots)
            {
                slot?.Commit();
            }
        }
    }

    public static int NumSlots
    {
        get
        {
            return ms_NumSlots;
        }
    }

    public static bool IsValidSlotID(int slotID)
    {
        return (slotID >= 0) && (slotID < NumSlots);
    }

    /// <summary>
    /// The slot's name is its index in decimal, so 2 gives "2"; the platform file system maps that
    /// name to a filename.
    /// </summary>
    public static string GetSlotName(int slotID)
    {
        return slotID.ToString();
    }

    public static IEnumerable<string> GetFilenames(int slotID)
    {
        ValidateSlotID(slotID);
        return GetSlot(slotID)?.AllFiles ?? Enumerable.Empty<string>();
    }

    public static bool FileExists(int slotID, string filename)
    {
        ValidateSlotID(slotID);
        return GetSlot(slotID)?.FileExists(filename) ?? false;
    }

    public static bool DeleteFile(int slotID, string filename)
    {
        ValidateSlotID(slotID);
        var result = GetSlot(slotID)?.DeleteFile(filename) ?? false;
        // Changed is raised after every delete or write, even when nothing was altered or the call
        // returned false.
        OnChanged();
        return result;
    }

    public static bool DeleteFiles(int slotID, params string[] filenames)
    {
        ValidateSlotID(slotID);
        var result = GetSlot(slotID)?.DeleteFiles(filenames) ?? false;
        OnChanged();
        return result;
    }

    public static bool DeleteAllFiles(int slotID)
    {
        ValidateSlotID(slotID);
        Log($"ResetSlot: slotID={slotID}");
        var result = GetSlot(slotID)?.DeleteAllFiles() ?? false;
        OnChanged();
        return result;
    }

    public static bool WriteFile(int slotID, string filename, string text)
    {
        ValidateSlotID(slotID);
        ValidateFilename(filename);
        var result = GetSlot(slotID)?.WriteFile(filename, text) ?? false;
        OnChanged();
        return result;
    }

    public static bool ReadFile(int slotID, string filename, out string text)
    {
        ValidateSlotID(slotID);
        ValidateFilename(filename);

        var slot = GetSlot(slotID);
        if (slot != null && slot.ReadFile(filename, out text))
        {
            return true;
        }

        text = null;
        return false;
    }

    public static event Action Changed;
    public static event Action Committing;

    private static void OnChanged()
    {
        try
        {
            Changed();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    private static void OnCommitting()
    {
        try
        {
            Committing();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Only logs an error and lets the caller continue. An out-of-range ID then finds no slot, so
    /// the operation returns false or an empty list.
    /// </summary>
    private static void ValidateSlotID(int slotID)
    {
        if ((slotID < 0) || (slotID >= ms_NumSlots))
        {
            LogError($"SlotID '{slotID}' is out of range [0..{ms_NumSlots - 1}].");
        }
    }

    private static void ValidateFilename(string filename)
    {
        if (string.IsNullOrWhiteSpace(filename))
        {
            LogError($"Filename is null or empty.");
        }
    }

    /// <summary>
    /// ElementAtOrDefault returns null rather than throwing for indexes outside the array, negative
    /// ones included.
    /// </summary>
    private static BufferedFileSystem GetSlot(int slotID)
    {
        return ms_Slots.ElementAtOrDefault(slotID);
    }

    #region debug logging

    [Conditional("LOGGING")]
    private static void Log(string text, UnityEngine.Object context = null)
    {
        Debug.Log($"<color=white>[SaveSlots] {text}</color>", context);
    }

    /// <summary>
    /// Prints only when both VERBOSE and LOGGING are defined, because its call to Log is itself
    /// conditional.
    /// </summary>
    [Conditional("VERBOSE")]
    private static void LogVerbose(string text, UnityEngine.Object context = null)
    {
        Log(text, context);
    }

    private static void LogError(string text, UnityEngine.Object context = null)
    {
        Debug.LogError($"<color=red>[SaveSlots] {text}</color>", context);
    }

    #endregion
}
