/*
 * Keeps one in-memory table of string keys and string values for the selected slot, filled by the
 * write calls between BeginSave and EndSave, or by BeginLoad from a file and read back until
 * EndLoad. The ms_Keys buffer is shared by both phases and cleared at every begin and end. EndSave
 * turns the buffer into a SaveData list, writes it as JSON through SaveSlots, and BeginLoad reads
 * that file back through Parse. Typed helpers store everything as text: numbers via ToString,
 * bools as "1"/"0", objects as JsonUtility JSON. The Validate helpers only log errors, so each
 * public method also checks the state itself before acting. The LOGGING symbol keeps Log calls
 * compiled in.
 */
#define LOGGING

using System;
using System.Collections.Generic;
using UnityEngine;

public static class SaveSystem
{
    /// <summary>
    /// Slot index used by every file call; it starts at 0 and only changes through SetSlotID, which
    /// accepts only values in [0, NumSlots).
    /// </summary>
    private static int ms_SlotID;
    /// <summary>
    /// Non-null only while a save is open; EndSave compares it with the id it is given.
    /// </summary>
    private static string ms_SaveID;
    /// <summary>
    /// Set by BeginLoad before the file is read or parsed, so IsLoading stays true even when that
    /// load fails, until EndLoad clears it.
    /// </summary>
    private static string ms_LoadID;

    /// <summary>
    /// A repeated key keeps the last value written or parsed; clearing on each begin and end keeps
    /// values from carrying over between sessions.
    /// </summary>
    private static readonly Dictionary<string, string> ms_Keys = new Dictionary<string, string>();

    public static bool IsLoading
    {
        get { return ms_LoadID != null; }
    }

    public static bool IsSaving
    {
        get { return ms_SaveID != null; }
    }

    public static int NumSlots
    {
        get { return SaveSlots.NumSlots; }
    }

    public static int SlotID
    {
        get { return ms_SlotID; }
    }

    /// <summary>
    /// Example with 3 slots: 2 is accepted, while 3 or -1 return false and leave the current slot
    /// unchanged.
    /// </summary>
    public static bool SetSlotID(int slotID)
    {
        if (slotID >= 0 && slotID < NumSlots)
        {
            ms_SlotID = slotID;
            return true;
        }
        return false;
    }

    public static IEnumerable<string> AllFilenames
    {
        get { return SaveSlots.GetFilenames(ms_SlotID); }
    }

    public static bool FileExists(string filename)
    {
        return SaveSlots.FileExists(ms_SlotID, filename);
    }

    public static bool DeleteFile(string filename)
    {
        return SaveSlots.DeleteFile(ms_SlotID, filename);
    }

    public static bool DeleteFiles(params string[] filenames)
    {
        ValidateSlotID(ms_SlotID);
        return SaveSlots.DeleteFiles(ms_SlotID, filenames);
    }

    public static bool DeleteAllFiles()
    {
        ValidateSlotID(ms_SlotID);
        return SaveSlots.DeleteAllFiles(ms_SlotID);
    }

    public static bool WriteFile(string filename, string text)
    {
        return SaveSlots.WriteFile(ms_SlotID, filename, text);
    }

    public static bool ReadFile(string filename, out string text)
    {
        return SaveSlots.ReadFile(ms_SlotID, filename, out text);
    }

    public static void BeginSave(string saveID)
    {
        ValidateSlotID(ms_SlotID);
        ValidateFilename(saveID);
        ValidateIsNotLoading();
        ValidateIsNotSaving();

        // Because the validators above only log, this check is what stops a second BeginSave, or a
        // save during a load, from replacing the open session.
        if (!IsLoading && !IsSaving)
        {
            ms_SaveID = saveID;
            ms_Keys.Clear();
        }
    }

    public static string EndSave(string id)
    {
        ValidateSlotID(ms_SlotID);
        ValidateFilename(id);
        ValidateIsSaving();
        ValidateIsSaving(id);

        if (IsSaving)
        {
            // The buffer is copied into a list of KeyValue structs because JsonUtility serializes
            // serializable structs and lists but not dictionaries.
            SaveData saveData = new SaveData { Items = new List<KeyValue>() };

            foreach (KeyValuePair<string, string> entry in ms_Keys)
                saveData.Items.Add(new KeyValue { Key = entry.Key, Value = entry.Value });

            string json = JsonUtility.ToJson(saveData, true);
            // The file is written under the id passed here, even if it differs from the id given
            // to BeginSave. The JSON is returned whatever WriteFile reports.
            SaveSlots.WriteFile(ms_SlotID, id, json);

            ms_SaveID = null;
            ms_Keys.Clear();
            return json;
        }
        return null;
    }

    /// <summary>
    /// Returns the raw JSON only when Parse accepts it. A missing, blank or malformed file returns
    /// null, but the load stays open until EndLoad.
    /// </summary>
    public static string BeginLoad(string id)
    {
        ValidateSlotID(ms_SlotID);
        ValidateFilename(id);
        ValidateIsNotLoading();
        ValidateIsNotSaving();

        if (!IsLoading && !IsSaving)
        {
            ms_LoadID = id;
            ms_Keys.Clear();

            string json;
            SaveSlots.ReadFile(ms_SlotID, id, out json);
            // Parse rejects null or blank text, so a file that could not be read ends in the null
            // return below.
            if (Parse(json))
                return json;
        }
        return null;
    }

    /// <summary>
    /// The id is only checked for being blank; it is not matched against the id of the open load.
    /// </summary>
    public static void EndLoad(string id)
    {
        ValidateSlotID(ms_SlotID);
        ValidateFilename(id);
        ValidateIsLoading();

        if (IsLoading)
        {
            ms_LoadID = null;
            ms_Keys.Clear();
        }
    }

    public static void WriteString(string key, string value)
    {
        ValidateIsSaving();
        if (IsSaving)
            ms_Keys[key] = value;
    }

    /// <summary>
    /// Stored as "1" or "0"; ReadBool also accepts "True".
    /// </summary>
    public static void WriteBool(string key, bool value)
    {
        WriteInt(key, value ? 1 : 0);
    }

    public static void WriteInt(string key, int value)
    {
        ValidateIsSaving();
        if (IsSaving)
            ms_Keys[key] = value.ToString();
    }

    public static void WriteLong(string key, long value)
    {
        ValidateIsSaving();
        if (IsSaving)
            ms_Keys[key] = value.ToString();
    }

    /// <summary>
    /// Outside a save this does nothing and logs nothing, unlike the other writers. An object is
    /// stored as its JsonUtility JSON string.
    /// </summary>
    public static void Write<T>(string key, T instance)
    {
        if (IsSaving)
        {
            string json = JsonUtility.ToJson(instance);
            WriteString(key, json);
        }
    }

    public static string ReadString(string key)
    {
        ValidateIsLoading();
        if (IsLoading)
        {
            string value;
            ms_Keys.TryGetValue(key, out value);
            return value;
        }
        return null;
    }

    public static bool ReadBool(string key)
    {
        string value = ReadString(key);
        // A missing key gives null, so the result is false; any text other than "1" or "True" is
        // also false.
        return value == "1" || value == "True";
    }

    /// <summary>
    /// A missing key and unparsable text both give 0, because TryParse sets its out value to 0 when
    /// it fails. For example, "12" gives 12, while "abc" gives 0.
    /// </summary>
    public static int ReadInt(string key)
    {
        ValidateIsLoading();
        if (IsLoading)
        {
            string text;
            ms_Keys.TryGetValue(key, out text);
            int value;
            int.TryParse(text, out value);
            return value;
        }
        return 0;
    }

    /// <summary>
    /// Same rules as ReadInt; a value written by WriteLong above int range can only be read back
    /// correctly here.
    /// </summary>
    public static long ReadLong(string key)
    {
        ValidateIsLoading();
        if (IsLoading)
        {
            string text;
            ms_Keys.TryGetValue(key, out text);
            long value;
            long.TryParse(text, out value);
            return value;
        }
        return 0L;
    }

    /// <summary>
    /// Returns false for no open load, a missing key or JSON that throws while parsing. It returns
    /// true for any JSON that parses, even if fields are absent.
    /// </summary>
    public static bool TryRead<T>(string key, out T value)
    {
        if (IsLoading)
        {
            string json = ReadString(key);
            if (json != null)
            {
                try
                {
                    value = JsonUtility.FromJson<T>(json);
                    return true;
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        value = default(T);
        return false;
    }

    /// <summary>
    /// Every failure returns default(T), so a stored default value can't be told apart from a
    /// missing key; TryRead can tell them apart.
    /// </summary>
    public static T Read<T>(string key)
    {
        if (IsLoading)
        {
            string json = ReadString(key);
            if (json != null)
            {
                try
                {
                    return JsonUtility.FromJson<T>(json);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
        return default(T);
    }

    /// <summary>
    /// Runtime-typed form of Read&lt;T&gt;; it returns null on any failure.
    /// </summary>
    public static object Read(string key, Type type)
    {
        if (IsLoading)
        {
            string json = ReadString(key);
            if (json != null)
            {
                try
                {
                    return JsonUtility.FromJson(json, type);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
        return null;
    }

    public static void Read(string key, Action<string, bool> completedCallback)
    {
        if (IsLoading)
        {
            string text = ReadString(key);
            // An empty stored string is reported as not found, the same as a missing key.
            if (string.IsNullOrEmpty(text))
                completedCallback(null, false);
            else
                completedCallback?.Invoke(text, true);
        }
        else
        {
            completedCallback(null, false);
        }
    }

    /// <summary>
    /// Whitespace-only text skips both branches and reaches the final call with false. A parse
    /// exception is logged and also ends at that call.
    /// </summary>
    public static void Read<T>(string key, Action<T, bool> completedCallback)
    {
        if (IsLoading)
        {
            try
            {
                string json = ReadString(key);
                if (string.IsNullOrEmpty(json))
                {
                    completedCallback?.Invoke(default(T), false);
                    return;
                }

                if (!string.IsNullOrWhiteSpace(json))
                {
                    T value = JsonUtility.FromJson<T>(json);
                    completedCallback?.Invoke(value, true);
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        completedCallback?.Invoke(default(T), false);
    }

    /// <summary>
    /// Merges the parsed items into ms_Keys. Any non-blank text that parses returns true, even with
    /// no Items: for example, "{}" returns true and adds nothing.
    /// </summary>
    private static bool Parse(string json)
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(json))
            {
                SaveData saveData = JsonUtility.FromJson<SaveData>(json);
                if (saveData.Items != null)
                {
                    foreach (KeyValue item in saveData.Items)
                        ms_Keys[item.Key] = item.Value;
                }
                return true;
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
        return false;
    }

    /// <summary>
    /// Example with NumSlots 3 and slot 5: it logs "SlotID '5' is out of range [0..2]."
    /// </summary>
    private static void ValidateSlotID(int slotID)
    {
        if (slotID < 0 || slotID >= NumSlots)
            LogError(string.Format("SlotID '{0}' is out of range [0..{1}].", slotID, NumSlots - 1));
    }

    private static void ValidateFilename(string filename)
    {
        if (string.IsNullOrWhiteSpace(filename))
            LogError("ID is null or empty.");
    }

    private static void ValidateIsNotSaving()
    {
        if (ms_SaveID != null)
            LogError("Save is in progress.");
    }

    private static void ValidateIsSaving()
    {
        if (ms_SaveID == null)
            LogError("No save is in progress.");
    }

    private static void ValidateIsSaving(string id)
    {
        if (ms_SaveID != id)
            LogError("Save '" + id + "' requested, but '" + ms_SaveID + "' is in progress.");
    }

    private static void ValidateIsNotLoading()
    {
        if (ms_LoadID != null)
            LogError("Load is in progress.");
    }

    private static void ValidateIsLoading()
    {
        if (ms_LoadID == null)
            LogError("No load is in progress.");
    }

    private static void ValidateIsLoading(string id)
    {
        if (ms_LoadID != id)
            LogError("Load '" + id + "' requested, but '" + ms_LoadID + "' is in progress.");
    }

    /// <summary>
    /// Calls are removed at compile time unless LOGGING is defined; the define at the top of this
    /// file keeps them.
    /// </summary>
    [System.Diagnostics.Conditional("LOGGING")]
    private static void Log(string text, UnityEngine.Object context = null)
    {
        Debug.Log("<color=white>[SaveSystem] " + text + "</color>", context);
    }

    /// <summary>
    /// Needs VERBOSE, which this file does not define, and the Log it forwards to still needs
    /// LOGGING.
    /// </summary>
    [System.Diagnostics.Conditional("VERBOSE")]
    private static void LogVerbose(string text, UnityEngine.Object context = null)
    {
        Log(text, context);
    }

    /// <summary>
    /// Not conditional, so validation errors are reported in every build.
    /// </summary>
    private static void LogError(string text, UnityEngine.Object context = null)
    {
        Debug.LogError("<color=red>[SaveSystem] " + text + "</color>", context);
    }

    [Serializable]
    private struct KeyValue
    {
        public string Key;
        public string Value;
    }

    /// <summary>
    /// Root object of a save file, in the form {"Items":[{"Key":...,"Value":...}]}.
    /// </summary>
    [Serializable]
    private struct SaveData
    {
        public List<KeyValue> Items;
    }
}
