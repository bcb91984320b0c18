/*
 * Seeds save slots from earlier save data. ImportDemoSlot copies the demo slot file over slot 0's
 * file. ImportOldSlots reads every file from numbered slot directories under the base directory
 * and writes each one, decompressed when needed, into the matching slot under its bare filename.
 * It commits once if anything was imported. Both methods log exceptions and return false.
 */
using System;
using System.IO;
using UnityEngine;

public static class SaveSlotsImporter
{
    public static bool ImportDemoSlot(IPlatformFileSystem fileSystem)
    {
        try
        {
            var demoFilename = fileSystem.GetSlotFilename("demo");
            if (fileSystem.FileExists(demoFilename))
            {
                var slot0Filename = fileSystem.GetSlotFilename("0");
                fileSystem.CopyFile(demoFilename, slot0Filename);
                return true;
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        return false;
    }

    public static bool ImportOldSlots(IPlatformFileSystem fileSystem)
    {
        try
        {
            bool success = false;

            var baseDirectory = fileSystem.GetBaseDirectory();

            for (int slotIndex = 0; slotIndex < SaveSlots.NumSlots; ++slotIndex)
            {
                var slotDirectory = Path.Combine(baseDirectory, slotIndex.ToString());
                var slotName = SaveSlots.GetSlotName(slotIndex);
                if (fileSystem.DirectoryExists(slotDirectory))
                {
                    var filenames = fileSystem.EnumerateFilesInDirectory(slotDirectory);
                    foreach (var filename in filenames)
                    {
                        var content = fileSystem.ReadFile(filename);
                        // Text not starting with '{' is taken as Compressor output and unpacked
                        // first.
                        if ((content.Length > 0) && (content[0] != '{'))
                        {
                            content = Compressor.DecompressString(content);
                        }
                        SaveSlots.WriteFile(slotIndex, Path.GetFileName(filename), content);
                        success = true;
                    }
                }
            }

            // A single commit covers all imported files across every slot.
            if (success)
            {
                SaveSlots.Commit();
            }
            return success;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        return false;
    }
}
