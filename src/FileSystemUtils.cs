using System;
using System.IO;
using UnityEngine;

/// <summary>
/// File system utilities.
/// </summary>
public static class FileSystemUtils
{
    /// <summary>
    /// Thin wrappers over System.IO, so file access goes through one place; exceptions pass through
    /// unchanged.
    /// </summary>
    public static string ReadAllText(string fullPath)
    {
        return File.ReadAllText(fullPath);
    }
    
    public static void WriteAllText(string fullPath, string text)
    {
        File.WriteAllText(fullPath, text);
    }

    public static byte[] ReadAllBytes(string fullPath)
    {
        return File.ReadAllBytes(fullPath);
    }
    
    public static void WriteAllBytes(string fullPath, byte[] bytes)
    {
        File.WriteAllBytes(fullPath, bytes);
    }

    public static DateTime GetCreationTime(string fullPath)
    {
        return File.GetCreationTime(fullPath);
    }

    public static bool FileExists(string fullPath)
    {
        return File.Exists(fullPath);
    }

    public static void DeleteFile(string fullPath)
    {
        File.Delete(fullPath);
    }
    
    public static void DeleteDirectory(string fullPath)
    {
        // The non-recursive overload, so it throws if the directory is not empty.
        Directory.Delete(fullPath);
    }

    public static bool DirectoryExists(string fullPath)
    {
        return Directory.Exists(fullPath);
    }
    
    public static void CreateDirectory(string fullPath)
    {
        // Succeeds without error if the directory already exists.
        Directory.CreateDirectory(fullPath);
    }
    
    public static string[] GetDirectories(string fullPath)
    {
        return Directory.GetDirectories(fullPath);
    }

    public static string[] GetFiles(string fullPath)
    {
        return Directory.GetFiles(fullPath);
    }

    /// <summary>
    /// Builds the platform specific path.
    /// </summary>
    /// <remarks>
    /// Converts a local path to WWW-usable path.
    /// Related to the last bullet point of:
    /// http://docs.unity3d.com/Documentation/ScriptReference/WWW.html
    /// "Non-US languages on Windows platform are not supported (e.g. Cyrillic or Kanji symbols in file names)."
    /// </remarks>
    /// <returns>The platform specific path.</returns>
    /// <param name="path">Path.</param>
    public static string BuildPlatformSpecificPath(string path)
    {
        if (Application.isEditor)
        {
            return string.Format("{0}{1}", "file://", path);
        }
                
        return string.Format("{0}{1}", "file://", path);
    }
    
    /// <summary>
    /// Copy the specified sourceFileName, destFileName and overwrite.
    /// </summary>
    /// <param name='sourceFileName'>
    /// Source file name.
    /// </param>
    /// <param name='destFileName'>
    /// Destination file name.
    /// </param>
    /// <param name='overwrite'>
    /// Overwrite.
    /// </param>
    public static void Copy(string sourceFileName, string destFileName, bool overwrite = false)
    {
        // When overwrite is false, an existing destination makes the call throw.
        File.Copy(sourceFileName, destFileName, overwrite);
    }
}
