/*
 * Generates gift codes for one store bundle and stores each as a GiftCodeEntity. Entities are
 * committed every 10,000 codes. All codes are then written, one per line, to a UTF-8 text file
 * without a byte order mark under standalone-src-scripts/scripts/giftcodes, relative to the
 * working directory.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using java.lang;
using platform.model.entity;
using platform.model.entity.store;
using CallersBane.Gameplay;
using platform.service.store;

namespace scripts
{
	public class GiftCodeGenerator
	{
		private const int GIFT_CODE_PARTS = 3;
		private static readonly char[] VALID_GIFT_CODE_LETTERS = new char[]
		{
			'B',
			'C',
			'D',
			'F',
			'G',
			'H',
			'J',
			'K',
			'M',
			'P',
			'Q',
			'R',
			'T',
			'V',
			'W',
			'X',
			'Y',
			'Z'
		};
		private static readonly char[] VALID_GIFT_CODE_DIGITS = new char[]
		{
			'2',
			'3',
			'4',
			'6',
			'7',
			'8',
			'9'
		};
		/// <summary>
		/// Every character of a code is drawn from this cryptographic generator through
		/// NextSecureInt.
		/// </summary>
		private static readonly RandomNumberGenerator SECURE_RANDOM = new RNGCryptoServiceProvider();

		public static void Main(string[] args)
		{
			try
			{
				GiftCodeGenerator.Generate(250000, "HB-2", "HB-2.2", 2L);
			}
			catch (System.Exception ex)
			{
				System.Console.WriteLine("Error!!!\n" + ex.Message);
			}
		}

		private static void Generate(int n, string desc, string filename, long bundleId)
		{
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < n; i++)
			{
				string text = GiftCodeGenerator.GenerateGiftCode();
				new GiftCodeEntity(text, StoreItemEntity.ItemType.BUNDLE, new long?(bundleId), desc).Save();
				stringBuilder.Append(text);
				stringBuilder.Append("\n");
				// 250,000 is a multiple of 10,000, so with the arguments in Main the last batch is
				// committed inside the loop.
				if ((i + 1) % 10000 == 0)
				{
					System.Console.WriteLine("Committing " + i);
					Dao.Commit();
				}
			}
			string text2 = "standalone-src-scripts/scripts/giftcodes/" + filename + ".txt";
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(text2)));
			File.WriteAllText(text2, stringBuilder.ToString(), new UTF8Encoding(false));
			Dao.CloseEntityManager();
		}

		public static string GenerateUUID()
		{
			return System.Guid.NewGuid().ToString("N");
		}

		/// <summary>
		/// Builds three hyphen-separated groups. Each group is letter, digit, letter, digit, taken
		/// from 18 letters and 7 digits, as in B2C3-D4F6-G7H8.
		/// </summary>
		public static string GenerateGiftCode()
		{
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < GIFT_CODE_PARTS; i++)
			{
				for (int j = 0; j < 2; j++)
				{
					stringBuilder.Append(GiftCodeGenerator.VALID_GIFT_CODE_LETTERS[GiftCodeGenerator.NextSecureInt(GiftCodeGenerator.VALID_GIFT_CODE_LETTERS.Length)]);
					stringBuilder.Append(GiftCodeGenerator.VALID_GIFT_CODE_DIGITS[GiftCodeGenerator.NextSecureInt(GiftCodeGenerator.VALID_GIFT_CODE_DIGITS.Length)]);
				}
				if (i < GIFT_CODE_PARTS - 1)
				{
					stringBuilder.Append('-');
				}
			}
			return stringBuilder.ToString();
		}

		private static int NextSecureInt(int bound)
		{
			byte[] buffer = new byte[4];
			// Rejection sampling keeps every residue equally likely. For a bound of 7,
			// uint.MaxValue modulo 7 is 3, so the limit is 4294967292, a multiple of 7, and the
			// four values above it are drawn again.
			uint limit = uint.MaxValue - (uint.MaxValue % (uint)bound);
			uint value;
			do
			{
				GiftCodeGenerator.SECURE_RANDOM.GetBytes(buffer);
				value = BitConverter.ToUInt32(buffer, 0);
			}
			while (value >= limit);
			return (int)(value % (uint)bound);
		}
	}
}
