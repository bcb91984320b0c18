/*
 * Abstracts storage behind string paths: a base directory, a filename for each slot ID, existence
 * checks, and whole files read and written as text.
 */
using System.Collections.Generic;

public interface IPlatformFileSystem
{
    string GetBaseDirectory();

    string GetSlotFilename(string slotID);

    bool FileExists(string path);

    void EnsureDirectory(string directory);

    bool DirectoryExists(string directory);

    IEnumerable<string> EnumerateFilesInDirectory(string directory);

    void WriteFile(string filename, string text);

    string ReadFile(string filename);

    void DeleteFile(string filename);

    void CopyFile(string srcFilename, string destFilename);
}
