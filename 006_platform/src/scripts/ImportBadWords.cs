/*
 * Imports every regular file in the wordlists directory as bad words. Each line is cleaned with
 * ChatService.Clean, then lines that are empty or start with # after cleaning are dropped, and the
 * rest are inserted. Everything is committed once at the end, so any exception, including a
 * missing directory, leaves nothing committed and is only printed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using java.lang;
using platform.model.entity;
using platform.model.entity.chat;
using platform.service.chat;

namespace scripts
{
	public class ImportBadWords
	{
		public static void Main(string[] args)
		{
			ImportBadWords importBadWords = new ImportBadWords();
			importBadWords.Run();
			Dao.CloseEntityManager();
		}

		public void Run()
		{
			try
			{
				string path = "standalone-src-scripts/scripts/wordlists/";
				string[] array = Directory.Exists(path) ? Directory.GetFileSystemEntries(path) : null;
				if (array == null) throw new java.lang.NullPointerException();
				for (int i = 0; i < array.Length; i++)
				{
					string text = array[i];
					// Subdirectories are skipped and are not searched.
					if (!Directory.Exists(text))
					{
						System.Console.WriteLine("Importing " + Path.GetFileName(text));
						List<string> list = ReadAllLines(text);
						AddWords(list);
					}
				}
				Dao.Commit();
				Dao.CloseEntityManager();
			}
			catch (System.Exception ex)
			{
				System.Console.WriteLine("ERROR: " + java.lang.JavaThrowable.ToString(ex));
			}
		}

		private void AddWords(List<string> words)
		{
			foreach (string text in words)
			{
				string word = ChatService.Clean(text);
				// The # test runs on the cleaned text, so a comment line counts only if its #
				// survives Clean at position 0.
				if (word.Length != 0 && word.IndexOf("#", StringComparison.Ordinal) != 0)
				{
					BadWordEntity.Insert(word);
				}
			}
		}

		internal List<string> ReadAllLines(string file)
		{
			StreamReader streamReader = new StreamReader(file, new UTF8Encoding(false));
			List<string> result;
			try
			{
				List<string> list = new List<string>();
				string text = streamReader.ReadLine();
				while (text != null)
				{
					list.Add(text);
					text = streamReader.ReadLine();
				}
				result = list;
			}
			finally
			{
				// The reader is closed in finally, so a failed read still releases the file before
				// the exception reaches Run.
				streamReader.Close();
			}
			return result;
		}
	}
}
