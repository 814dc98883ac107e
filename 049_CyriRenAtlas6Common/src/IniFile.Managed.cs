using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CyriRen.Atlas6.Common
{
    /// <summary>
    /// The kernel32 profile calls exist only on Windows. Elsewhere (Mono) the same INI rules are
    /// applied in managed code: sections and keys match without case, a write replaces the key in
    /// its section or appends it (and the section) at the end, a read returns the default when the
    /// key is missing and cuts the value to size - 1 characters.
    /// </summary>
    public abstract partial class IniFile
    {
        private static readonly bool IsWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

        private static void ManagedWriteProfileString(string section, string key, string value, string filePath)
        {
            var lines = File.Exists(filePath) ? new List<string>(File.ReadAllLines(filePath)) : new List<string>();
            var sectionStart = FindSection(lines, section);
            if (sectionStart < 0)
            {
                // As WritePrivateProfileString: deleting from a missing section changes nothing.
                if (key == null || value == null) return;
                lines.Add($"[{section}]");
                lines.Add($"{key}={value}");
            }
            else if (key == null)
            {
                lines.RemoveRange(sectionStart, SectionEnd(lines, sectionStart) - sectionStart);
            }
            else
            {
                var sectionEnd = SectionEnd(lines, sectionStart);
                var keyLine = FindKey(lines, sectionStart, sectionEnd, key);
                if (value == null) { if (keyLine >= 0) lines.RemoveAt(keyLine); }
                else if (keyLine >= 0) lines[keyLine] = $"{key}={value}";
                else
                {
                    // After the section's last non-blank line.
                    var insertAt = sectionEnd;
                    while (insertAt - 1 > sectionStart && string.IsNullOrWhiteSpace(lines[insertAt - 1])) insertAt--;
                    lines.Insert(insertAt, $"{key}={value}");
                }
            }
            File.WriteAllLines(filePath, lines, new UTF8Encoding(false));
        }

        private static string ManagedGetProfileString(string section, string key, string defaultValue, int size, string filePath)
        {
            string result = null;
            if (File.Exists(filePath))
            {
                var lines = new List<string>(File.ReadAllLines(filePath));
                var sectionStart = FindSection(lines, section);
                if (sectionStart >= 0)
                {
                    var keyLine = FindKey(lines, sectionStart, SectionEnd(lines, sectionStart), key);
                    if (keyLine >= 0)
                    {
                        result = lines[keyLine].Substring(lines[keyLine].IndexOf('=') + 1).Trim();
                        // Surrounding quotes are dropped, as the Windows call does.
                        if (result.Length > 1 && (result[0] == '"' || result[0] == '\'') && result[result.Length - 1] == result[0])
                            result = result.Substring(1, result.Length - 2);
                    }
                }
            }
            result = result ?? (defaultValue ?? string.Empty).Trim();
            return result.Length > size - 1 ? result.Substring(0, size - 1) : result;
        }

        // Index of the "[section]" line, or -1.
        private static int FindSection(IList<string> lines, string section)
        {
            for (var i = 0; i < lines.Count; i++)
            {
                var line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]") &&
                    string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }

        // Index of the next section header after sectionStart, or the line count.
        private static int SectionEnd(IList<string> lines, int sectionStart)
        {
            var i = sectionStart + 1;
            while (i < lines.Count && !lines[i].TrimStart().StartsWith("[")) i++;
            return i;
        }

        private static int FindKey(IList<string> lines, int sectionStart, int sectionEnd, string key)
        {
            for (var i = sectionStart + 1; i < sectionEnd; i++)
            {
                var equals = lines[i].IndexOf('=');
                if (equals > 0 && string.Equals(lines[i].Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }
    }
}
