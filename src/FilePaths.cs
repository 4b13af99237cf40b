/*
 * Turns a relative path into an absolute one, rooted at overrideBasePath when that is set and
 * otherwise at a fixed subfolder of the user's Documents folder.
 */
using System;
using System.IO;
using UnityEngine;

public static class FilePaths
{
        public static string overrideBasePath;

        public static string getFolderPath(string relativePath)
        {
                if (overrideBasePath != null)
                {
                        // If relativePath is itself rooted, Path.Combine returns it unchanged;
                        // GetFullPath then resolves any ".." segments and normalises the
                        // separators.
                        return System.IO.Path.GetFullPath(System.IO.Path.Combine(overrideBasePath, relativePath));
                }
            
                return System.IO.Path.GetFullPath(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/Parkitect/",
                        relativePath));
        }
}
