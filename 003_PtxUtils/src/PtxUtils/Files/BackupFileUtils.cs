using System;
using System.IO;

namespace PtxUtils.Files
{
	/// <summary>
	/// Writes a file so that a failed write never loses the old content.
	/// </summary>
	public static class BackupFileUtils
	{
		/// <summary>
		/// save writes the new content to a temporary file beside path, which then replaces path.
		/// A good old file (checkExisting reads it without throwing) is kept as path + ".bak"; a
		/// corrupt one is dropped, so an earlier good backup survives. If save throws, path is
		/// left as it was.
		/// </summary>
		public static void WriteFileCreatingBackup(string path, Action<string> save, Action<string> checkExisting)
		{
			string tempPath = path + ".tmp";
			try
			{
				save(tempPath);
			}
			catch
			{
				File.Delete(tempPath);
				throw;
			}

			if (File.Exists(path))
			{
				bool isGood;
				try
				{
					checkExisting(path);
					isGood = true;
				}
				catch (Exception)
				{
					isGood = false;
				}

				if (isGood)
				{
					string backupPath = path + ".bak";
					File.Delete(backupPath);
					File.Move(path, backupPath);
				}
				else
					File.Delete(path);
			}
			File.Move(tempPath, path);
		}
	}
}
