// Replacement for the share plugin: prints what is shared, or an error when the file does not exist.
using System;
using System.IO;

public static class NativeShare
{
    public static void Share(string body, string filePath, string url, string subject, string mimeType, bool chooser, string chooserText)
    {
        if (!File.Exists(filePath))
        {
            Console.WriteLine("Share failed: no file " + filePath);
            return;
        }
        Console.WriteLine("Shared: " + filePath + " (" + mimeType + ")");
    }
}
