// Stand-in for the "lzip" native zip plug-in (static class lzip, global namespace).
// Here it extracts zip archives with System.IO.Compression.
#pragma warning disable CS8981
using System;
using System.IO;
using System.IO.Compression;

public static class lzip
{
	/// <summary>
	/// Extracts every entry of zipArchive under outPath, creating it and overwriting existing files
	/// (FileBuffer, null from the caller, is not read). progress[0] counts the files extracted so
	/// far. Returns 1 on success, -1 when the archive is missing, -2 when it is not a valid zip, -3
	/// when an entry would land outside outPath, -4 when writing fails.
	/// </summary>
	public static int decompress_File(string zipArchive, string outPath, int[] progress, byte[] FileBuffer = null)
	{
		if (string.IsNullOrEmpty(outPath))
		{
			return -4;
		}
		if (string.IsNullOrEmpty(zipArchive) || !File.Exists(zipArchive))
		{
			return -1;
		}
		Stream source;
		try
		{
			source = File.OpenRead(zipArchive);
		}
		catch (Exception)
		{
			return -1;
		}

		using (source)
		{
			ZipArchive archive;
			try
			{
				archive = new ZipArchive(source, ZipArchiveMode.Read);
			}
			catch (Exception)
			{
				return -2;
			}
			using (archive)
			{
				string root;
				try
				{
					root = Path.GetFullPath(outPath);
					Directory.CreateDirectory(root);
				}
				catch (Exception)
				{
					return -4;
				}
				string rootWithSep = root.EndsWith(Path.DirectorySeparatorChar.ToString()) ? root : root + Path.DirectorySeparatorChar;
				int count = 0;
				foreach (ZipArchiveEntry entry in archive.Entries)
				{
					string name = entry.FullName.Replace('\\', '/');
					string target = Path.GetFullPath(Path.Combine(root, name));
					if (!target.StartsWith(rootWithSep, StringComparison.Ordinal) && target != root)
					{
						return -3;
					}
					try
					{
						if (name.EndsWith("/"))
						{
							Directory.CreateDirectory(target);
							continue;
						}
						Directory.CreateDirectory(Path.GetDirectoryName(target));
						entry.ExtractToFile(target, true);
					}
					catch (InvalidDataException)
					{
						return -2;
					}
					catch (Exception)
					{
						return -4;
					}
					count++;
					if (progress != null && progress.Length > 0)
					{
						progress[0] = count;
					}
				}
			}
		}
		return 1;
	}
}
