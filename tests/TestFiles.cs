using System;
using System.IO;

namespace profinet_qc.Tests
{
    /// <summary>
    /// Writes test data as the station keeps it: CRLF lines. No "#end" line follows, so the last
    /// line that a test gives is parsed as the file's last line.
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
            File.WriteAllText(Path.Combine(folder, file), string.Join("\r\n", lines) + "\r\n");
        }
    }
}
