/*
 * Scans a fixed directory for subdirectories named after AvatarTypeEntity.Set values. For each one
 * it lists the entries whose names contain .png. Files already stored for that set are reported as
 * skipped. Every other name must contain one of six part keywords, or the import stops with an
 * InvalidOperationException. Any exception is caught and printed, and it ends the run before the
 * commit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using java.lang;
using platform.model.entity;
using platform.model.entity.avatar;
using CallersBane.Gameplay;

namespace scripts
{
	public class ImportAvatarTypes
	{
		private class PartFilter
		{
			public bool Accept(string file, string name)
			{
				// The test is a substring match, so a name such as head.png.bak also passes.
				return name.Contains(".png");
			}
		}

		private class SetFilter
		{
			public bool Accept(string file, string name)
			{
				if (!Directory.Exists(file))
				{
					return false;
				}
				try
				{
					// A name is accepted only if ValueOf parses it as a Set. An ArgumentException
					// from ValueOf means no value matched.
					java.lang.JavaEnums.ValueOf<AvatarTypeEntity.Set>(name);
					return true;
				}
				catch (System.ArgumentException)
				{
					return false;
				}
			}
		}

		public static void Main(string[] args)
		{
			ImportAvatarTypes importAvatarTypes = new ImportAvatarTypes();
			importAvatarTypes.ImportTypes();
			Dao.CloseEntityManager();
		}

		public void ImportTypes()
		{
			try
			{
				string[] array = ImportAvatarTypes.ListFiles("C:\\Users\\devuser\\Desktop\\sets", new System.Func<string, string, bool>(new SetFilter().Accept));
				// ListFiles returns null for a missing directory, which becomes an exception
				// caught below.
				if (array == null) throw new java.lang.NullPointerException();
				for (int i = 0; i < array.Length; i++)
				{
					string text = array[i];
					System.Console.WriteLine("###########################################");
					System.Console.WriteLine("Generating for set: " + Path.GetFileName(text) + " (" + Path.GetFullPath(text) + ")");
					GenerateForSet(text, java.lang.JavaEnums.ValueOf<AvatarTypeEntity.Set>(Path.GetFileName(text)));
				}
				Dao.Commit();
				Dao.CloseEntityManager();
			}
			catch (System.Exception ex)
			{
				System.Console.WriteLine("ERROR: " + java.lang.JavaThrowable.ToString(ex));
			}
		}

		private void GenerateForSet(string dir, AvatarTypeEntity.Set set)
		{
			string[] array = ImportAvatarTypes.ListFiles(dir, new Func<string, string, bool>(new PartFilter().Accept));
			if (array == null) throw new java.lang.NullPointerException();
			foreach (string text in array)
			{
				string name = Path.GetFileName(text);
				if (Exists(name, set))
				{
					System.Console.WriteLine("Skipping " + name);
				}
				else
				{
					System.Console.WriteLine("Adding part " + name);
					// The keywords are matched as substrings, so legs_01.png passes, and any name
					// containing one of the six words is accepted.
					if (!name.Contains("back_arm") && !name.Contains("body") && !name.Contains("torso") && !name.Contains("front_arm") && !name.Contains("head") && !name.Contains("legs"))
					{
						throw new System.InvalidOperationException("Unknown avatar part type " + name);
					}
				}
			}
		}

		private bool Exists(string filename, AvatarTypeEntity.Set set)
		{
			foreach (AvatarTypeEntity avatarTypeEntity in AvatarTypeEntity.All())
			{
				if (java.lang.JString.EqualsIgnoreCase(avatarTypeEntity.filename, filename))
				{
					AvatarTypeEntity.Set? set2 = avatarTypeEntity.set;
					AvatarTypeEntity.Set set3 = set;
					// The file counts as existing only when a stored entity with the same name,
					// compared without regard to case, has a non-null set equal to the given one.
					if (set2.GetValueOrDefault() == set3 && set2 != null)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Each entry's file name is passed to the filter together with the directory being listed,
		/// and the full entry path is what gets returned.
		/// </summary>
		private static string[] ListFiles(string dir, Func<string, string, bool> filter)
		{
			if (!Directory.Exists(dir))
			{
				return null;
			}
			List<string> list = new List<string>();
			foreach (string entry in Directory.GetFileSystemEntries(dir))
			{
				if (filter(dir, Path.GetFileName(entry)))
				{
					list.Add(entry);
				}
			}
			return list.ToArray();
		}
	}
}
