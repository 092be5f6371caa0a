using System;
using System.IO;

namespace profinet_qc.Tests
{
    /// <summary>
    /// Writes test data as the station keeps it: CRLF lines, ending with a "#end" line, since the
    /// parsers never read a file's last line.
    /// </summary>
    static class TestFiles
    {
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "profinet_qc_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static void Write(string folder, string file, params string[] lines)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, file), string.Join("\r\n", lines) + "\r\n#end\r\n");
        }
    }
}
