/*
 * Keeps an ini file as its raw text lines and reads, edits and writes keys by scanning those
 * lines, so comments, blank lines and order that are not touched stay as they were. FindLine,
 * GetSection and GetData locate a section header and key line for Read, Write and Remove, while
 * WriteSection replaces a whole section body. AlternateFunctionality switches the file encoding to
 * UTF-16 and the line form to "key = value". Load or LoadIfChanged fill the list, and Save or
 * ToString emit it after dropping one trailing blank line from the held list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace PtxUtils {
	/// <summary>
	/// This object represents an ini file and makes same provisions for preserving
	/// comments, empty lines, insignificant whitespace and for writing values in
	/// the same order as in the original ini file.
	/// </summary>
	public class IniLines {

		/// <summary>
		/// When true, files are read and saved as UTF-16 (Encoding.Unicode) instead of UTF-8, lines
		/// are written as "key = value", and parsing drops one space on each side of '='.
		/// </summary>
		public bool AlternateFunctionality = false;
        private List<string> lines;
        public IniLines() {
            this.lines = new List<string>();
        }
        public IniLines(IEnumerable<string> iniLines) {
            this.Load(iniLines);
        }
        protected void Load(IEnumerable<string> iniLines) {
            this.lines = iniLines.ToList();
        }
        public bool LoadIfChanged(string path) {
            // The file is read as UTF-8 first and, in alternate mode, read again as UTF-16, so
            // only the second read is used.
            string[] fileLines = File.ReadAllLines(path, Encoding.UTF8);
            if (this.AlternateFunctionality) {
                fileLines = File.ReadAllLines(path, Encoding.Unicode);
            }
            // With an equal line count only differing lines are replaced, and the result tells
            // whether any differed: 3 held lines against a 3-line file with one changed line
            // returns true after replacing that line. A different count replaces the whole list
            // and returns true.
            if (this.lines != null && fileLines.Length == this.lines.Count) {
                bool result = false;
                for (int i = 0; i < this.lines.Count; i++) {
                    if (fileLines[i] != this.lines[i]) {
                        result = true;
                        this.lines[i] = fileLines[i];
                    }
                }
                return result;
            }
            this.Load(fileLines);
            return true;
        }
        public void Save(string path) {
            // With no lines nothing is written, so an existing file at path is left as it is.
            if (this.lines.Count > 0) {
                // Trim a trailing blank line
                if (this.lines[this.lines.Count - 1].Trim().Length == 0)
                    this.lines.RemoveAt(this.lines.Count - 1);
				File.WriteAllLines(path, this.lines, AlternateFunctionality ? Encoding.Unicode : Encoding.UTF8);
            }
		}
        public void Write(string section, string key, string value) {
            string newLine = FormatLine(key, value);
            KeyValuePair<string, string> kvp;
			int index = this.FindLine(section, key, out kvp);

            // A found key has its line replaced; otherwise index is the section's last key line,
            // or its header, and the new line goes right after it. Example: "[a]", "x=1", "" gives
            // index 1, so "y=2" lands before the blank line.
            if (index >= 0) {
                if (kvp.Key != null) {
                    this.lines[index] = newLine;
                } else {
                    this.lines.Insert(index + 1, newLine);
                }
            } else {
                this.lines.Add("[" + section + "]");
                this.lines.Add(newLine);
                this.lines.Add("");
            }
        }
        public string Read(string section, string key) {
            return this.Read(section, key, null);
        }
        public string Read(string section, string key, string defaultValue) {
            KeyValuePair<string, string> kvp;
			this.FindLine(section, key, out kvp);
			// An unknown section or key gives defaultValue, which is null for the two-argument
			// overload.
			return kvp.Key == null ? defaultValue : kvp.Value;
        }
        public void Remove(string section, string key) {
            KeyValuePair<string, string> kvp;
			int index = this.FindLine(section, key, out kvp);
            if (index >= 0 && kvp.Key != null)
                this.lines.RemoveAt(index);
        }
        public IEnumerable<string> GetSections() {
            // Every header line is yielded in file order, so a section name that appears twice is
            // returned twice.
            return from line in this.lines
                select GetSection(line) into section
                where section != null
                select section;
        }
        public IEnumerable<KeyValuePair<string, string>> ReadSection(string section) {
            string currentSection = null;
            foreach (string line in this.lines) {
                // A header switches the current section and other lines keep it, so lines before
                // the first header belong to section null; unlike FindLine, every header with a
                // matching name contributes keys.
                currentSection = GetSection(line) ?? currentSection;
                if (currentSection == section) {
                    KeyValuePair<string, string> kvp = this.GetData(line);
                    if (kvp.Key != null)
                        yield return kvp;
                }
            }
        }
        public void WriteSection(string section, IEnumerable<KeyValuePair<string, string>> items) {
            int sectionIndex = this.lines.FindIndex(l => GetSection(l) == section);
            if (sectionIndex != -1) {
                // Everything between the first matching header and the next header, or the end, is
                // removed, including comments and blank lines.
                int nextSectionIndex = this.lines.FindIndex(sectionIndex + 1, l => GetSection(l) != null);
                if (nextSectionIndex != -1)
                    this.lines.RemoveRange(sectionIndex + 1, nextSectionIndex - sectionIndex - 1);
                else
                    this.lines.RemoveRange(sectionIndex + 1, this.lines.Count - sectionIndex - 1);
            } else {
                this.lines.Add("[" + section + "]");
                sectionIndex = this.lines.Count - 1;
            }
            // The blank line goes in first and the items are inserted before it, so the section
            // becomes header, item lines, then one blank line.
            this.lines.Insert(sectionIndex + 1, "");
            this.lines.InsertRange(sectionIndex + 1, from item in items
                                                         select this.FormatLine(item.Key, item.Value));
        }
        public override string ToString() {
            // Trim a trailing blank line
            if (this.lines.Count > 0 && this.lines[this.lines.Count - 1].Trim().Length == 0)
                this.lines.RemoveAt(this.lines.Count - 1);
            // An empty list gives "\r\n".
            return string.Join("\r\n", this.lines) + "\r\n";
        }
        /// <summary>
        /// Only the value passes through StringUtils.EscapeText; GetData unescapes it on read.
        /// </summary>
        private string FormatLine(string key, string value) {
            if (this.AlternateFunctionality)
                return key + " = " + StringUtils.EscapeText(value);
            else
                return key + "=" + StringUtils.EscapeText(value);
        }
        private static string GetSection(string line) {
            line = line.Trim();
            // Whitespace outside the brackets is ignored but not inside them: "  [ a ]" gives the
            // name " a ".
            if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
                return line.Substring(1, line.Length - 2);
            return null;
        }
        private KeyValuePair<string, string> GetData(string line) {
            KeyValuePair<string, string> nullPair = new KeyValuePair<string, string>(null, null);
            line = line.TrimStart();
            // Only '#' marks a comment; a line without '=' also gives the null pair, which callers
            // test through its null Key.
            if (line.StartsWith("#", StringComparison.Ordinal))
                return nullPair;
            string[] parts = line.Split(new char[] {'='}, 2);
            if (parts.Length <= 1)
                return nullPair;
            // Alternate mode removes one space before and after '=': "k = v" gives "k" and "v", "k
            // =" gives "k" and "". In normal mode "k = v" gives key "k " and value " v".
            if (this.AlternateFunctionality && parts[0].EndsWith(" ", StringComparison.Ordinal)) {
                if (parts[1].StartsWith(" ", StringComparison.Ordinal)) {
                    parts[0] = parts[0].Substring(0, parts[0].Length - 1);
                    parts[1] = parts[1].Substring(1);
                } else if (parts[1] == "") {
                    parts[0] = parts[0].Substring(0, parts[0].Length - 1);
                }
            }
            return new KeyValuePair<string, string>(parts[0], StringUtils.UnescapeText(parts[1]));
        }
        private int FindLine(string section, string key, out KeyValuePair<string, string> foundItem) {
            foundItem = new KeyValuePair<string, string>();
            int result = -1;
            int sectionIndex = this.lines.FindIndex(l => GetSection(l) == section);
            if (sectionIndex >= 0) {
                result = sectionIndex;
                for (int i = sectionIndex + 1; i < this.lines.Count; i++) {
                    if (GetSection(this.lines[i]) != null) {
                        break;
                    }
                    KeyValuePair<string, string> data = this.GetData(this.lines[i]);
                    if (data.Key != null) {
                        if (data.Key == key) {
                            foundItem = data;
                            result = i;
                            break;
                        }
                        // Each non-matching key line moves result forward, so on a miss it ends at
                        // the section's last key line, or the header if there is none, with
                        // foundItem's Key null; -1 means the section is missing.
                        result = i;
                    }
                }
            }
            return result;
        }

	}
}
