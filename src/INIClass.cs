/*
 * Reads and rewrites an ini file whose path is fixed at construction. IniWriteValue loads every
 * line, finds the first [Section] header (or appends one), replaces or adds Key=Value inside that
 * section, then writes the whole file back.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace LecStore
{
	/// <summary>
	/// ini 文件的读写
	/// </summary>
	public class INIClass
	{
		private string strIniPath;

		public INIClass(string INIPath)
		{
			strIniPath = INIPath;
		}

		public bool ExistINIFile()
		{
			return File.Exists(strIniPath);
		}

		/// <summary>
		/// 在 [Section] 下写入 Key=Value，同 WritePrivateProfileString
		/// </summary>
		public void IniWriteValue(string Section, string Key, string Value)
		{
			List<string> lines = ExistINIFile() ? new List<string>(File.ReadAllLines(strIniPath)) : new List<string>();
			// Headers match after trimming and ignoring case.
			int i = lines.FindIndex(line => line.Trim().Equals("[" + Section + "]", StringComparison.OrdinalIgnoreCase));
			if (i < 0)
			{
				lines.Add("[" + Section + "]");
				i = lines.Count - 1;
			}
			// nInsert moves past each non-blank line of the section, so a new key goes after the
			// last entry and before trailing blank lines: for [param], a=1, blank, [x], key b
			// lands at index 2.
			int nInsert = ++i;
			for (; i < lines.Count && !lines[i].TrimStart().StartsWith("["); i++)
			{
				if (lines[i].Split('=')[0].Trim().Equals(Key, StringComparison.OrdinalIgnoreCase))
				{
					// An existing key is removed and re-inserted at the same place.
					lines.RemoveAt(i);
					nInsert = i;
					break;
				}
				if (lines[i].Trim().Length > 0) nInsert = i + 1;
			}
			lines.Insert(nInsert, Key + "=" + Value);
			File.WriteAllLines(strIniPath, lines.ToArray());
		}
	}
}
