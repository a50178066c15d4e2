using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;

namespace TorbeRio
{
	/// <summary>
	/// The project's own data cipher plus the file, image and profile helpers around it. Callers
	/// also name it UTCEnDe (a using alias in their files): the UTC* and PRIDEVIO* members are the
	/// same operations under both halves of the rename. Every member is static but StitchImages,
	/// which is why the class itself is not static (ZalneLio writes new UTCEnDe()).
	///
	/// Cipher: Triple DES in CBC mode with PKCS7 padding. The 24-byte key is the first 24 bytes of
	/// the SHA-256 of the key string's UTF-8 bytes; a fresh 8-byte IV is put in front of the
	/// ciphertext, and the whole is Base64 text. Token data is keyed by the token serial number
	/// plus UTCKEYTAG.utckey; the one-argument forms use UTCKEYTAG.utckey alone. Whoever writes
	/// and whoever reads a value must use the same key string.
	/// </summary>
	internal class PRIDEVIOEnDe
	{
		#region 加解密

		/// <summary>
		/// Encrypts data with the key string and returns the Base64 text. The bytes are taken as
		/// they are, so the caller's choice of text encoding travels inside the ciphertext.
		/// </summary>
		public static string PRIDEVIOEncryptString(byte[] data, string key)
		{
			using (TripleDES des = CreateCipher(key))
			{
				des.GenerateIV();
				using (ICryptoTransform encryptor = des.CreateEncryptor())
				{
					byte[] cipher = encryptor.TransformFinalBlock(data, 0, data.Length);
					byte[] all = new byte[des.IV.Length + cipher.Length];
					Buffer.BlockCopy(des.IV, 0, all, 0, des.IV.Length);
					Buffer.BlockCopy(cipher, 0, all, des.IV.Length, cipher.Length);
					return Convert.ToBase64String(all);
				}
			}
		}

		public static string UTCEncryptString(byte[] data, string key)
		{
			return PRIDEVIOEncryptString(data, key);
		}

		/// <summary>
		/// Reverses PRIDEVIOEncryptString. Text that is not Base64, or a wrong key, throws
		/// (FormatException or CryptographicException); nothing is returned half-decrypted.
		/// </summary>
		public static byte[] PRIDEVIODecryptString(string data, string key)
		{
			byte[] all = Convert.FromBase64String(data);
			using (TripleDES des = CreateCipher(key))
			{
				int ivLength = des.BlockSize / 8;
				if (all.Length <= ivLength)
				{
					throw new CryptographicException("密文长度不正确");
				}
				byte[] iv = new byte[ivLength];
				Buffer.BlockCopy(all, 0, iv, 0, ivLength);
				des.IV = iv;
				using (ICryptoTransform decryptor = des.CreateDecryptor())
				{
					return decryptor.TransformFinalBlock(all, ivLength, all.Length - ivLength);
				}
			}
		}

		public static byte[] UTCDecryptString(string data, string key)
		{
			return PRIDEVIODecryptString(data, key);
		}

		/// <summary>
		/// For ciphertext read back from the key as bytes: the bytes are the Base64 text in UTF-8,
		/// and the plain bytes are returned as UTF-8 text.
		/// </summary>
		public static string PRIDEVIODecryptByte(byte[] data, string key)
		{
			return Encoding.UTF8.GetString(PRIDEVIODecryptString(Encoding.UTF8.GetString(data), key));
		}

		/// <summary>
		/// Built-in key form: UTF-8 text in, Base64 ciphertext out.
		/// </summary>
		public static string UTCEncryptString(string data)
		{
			return PRIDEVIOEncryptString(Encoding.UTF8.GetBytes(data), UTCKEYTAG.utckey);
		}

		/// <summary>
		/// Built-in key form of UTCEncryptString(string), giving the text back as UTF-8.
		/// </summary>
		public static string UTCDecryptString(string data)
		{
			return Encoding.UTF8.GetString(PRIDEVIODecryptString(data, UTCKEYTAG.utckey));
		}

		/// <summary>
		/// Built-in key form for binary data (ink streams, image bytes).
		/// </summary>
		public static string UTCEncryptBytes(byte[] data)
		{
			return PRIDEVIOEncryptString(data, UTCKEYTAG.utckey);
		}

		/// <summary>
		/// Built-in key form that returns the plain bytes.
		/// </summary>
		public static byte[] PRIDEVIODecryptToBytes(string data)
		{
			return PRIDEVIODecryptString(data, UTCKEYTAG.utckey);
		}

		public static byte[] UTCDecryptToBytes(string data)
		{
			return PRIDEVIODecryptToBytes(data);
		}

		/// <summary>
		/// Decrypts Base64 RSA ciphertext with the private key of a PFX and returns the plain bytes
		/// as Base64. Data longer than one RSA block is taken block by block (key size / 8 bytes
		/// each). fOAEP chooses OAEP (SHA-1) padding instead of PKCS#1 v1.5.
		/// </summary>
		public static string RSADecrypt(string base64, byte[] pfx, string password, bool fOAEP)
		{
			byte[] data = Convert.FromBase64String(base64);
			X509Certificate2 cert = new X509Certificate2(pfx, password, X509KeyStorageFlags.Exportable);
			RSA rsa = cert.GetRSAPrivateKey();
			if (rsa == null)
			{
				throw new CryptographicException("证书没有RSA私钥");
			}
			RSAEncryptionPadding padding = fOAEP ? RSAEncryptionPadding.OaepSHA1 : RSAEncryptionPadding.Pkcs1;
			int block = rsa.KeySize / 8;
			using (MemoryStream ms = new MemoryStream())
			{
				for (int offset = 0; offset < data.Length; offset += block)
				{
					byte[] chunk = new byte[Math.Min(block, data.Length - offset)];
					Buffer.BlockCopy(data, offset, chunk, 0, chunk.Length);
					byte[] plain = rsa.Decrypt(chunk, padding);
					ms.Write(plain, 0, plain.Length);
				}
				return Convert.ToBase64String(ms.ToArray());
			}
		}

		private static TripleDES CreateCipher(string key)
		{
			byte[] hash;
			using (SHA256 sha = SHA256.Create())
			{
				hash = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
			}
			byte[] desKey = new byte[24];
			Buffer.BlockCopy(hash, 0, desKey, 0, desKey.Length);
			TripleDES des = TripleDES.Create();
			des.Mode = CipherMode.CBC;
			des.Padding = PaddingMode.PKCS7;
			des.Key = desKey;
			return des;
		}

		#endregion

		#region 配置文件

		/// <summary>
		/// Reads [section] key from the UTCEKACI profile (through PRIDEVIOFn.ReadUtcekaciIniValue)
		/// and splits a value written as {"a"}{"b"}... into its items, e.g. {"x"}{""}{"y"} gives
		/// x, "", y. A value without that form comes back whole as the only item. A missing or
		/// empty value gives null. removeEmpty leaves out the empty items.
		/// </summary>
		public static string[] readProfile(string section, string key, bool removeEmpty = false)
		{
			string value = Pridevio.Utils.PRIDEVIOFn.ReadUtcekaciIniValue(section, key);
			if (string.IsNullOrEmpty(value))
			{
				return null;
			}
			MatchCollection matches = Regex.Matches(value, "\\{\"(.*?)\"\\}");
			if (matches.Count == 0)
			{
				return new string[] { value };
			}
			List<string> items = new List<string>();
			foreach (Match match in matches)
			{
				string item = match.Groups[1].Value;
				if (removeEmpty && item.Length == 0)
				{
					continue;
				}
				items.Add(item);
			}
			return items.ToArray();
		}

		#endregion

		#region 字符串和文件

		public static string[] split(string str, string separator, bool removeEmpty)
		{
			return str.Split(new string[] { separator }, removeEmpty ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None);
		}

		public static string b2s(byte[] data)
		{
			return Encoding.UTF8.GetString(data);
		}

		public static byte[] s2b(string str)
		{
			return Encoding.UTF8.GetBytes(str);
		}

		public static int s2i(string str)
		{
			return Convert.ToInt32(str.Trim());
		}

		public static byte[] readfile(string fileName)
		{
			return File.ReadAllBytes(fileName);
		}

		public static void writefile(string fileName, byte[] data)
		{
			File.WriteAllBytes(fileName, data);
		}

		/// <summary>
		/// Creates an empty file with the given extension (without the dot) in the temp folder and
		/// returns its path.
		/// </summary>
		public static string createTempFile(string ext)
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "." + ext);
			File.Create(path).Close();
			return path;
		}

		/// <summary>
		/// Puts newFile in the place of srcFile: newFile is copied over srcFile, then deleted. Used
		/// after a document was written to a temp file, so the original is only replaced once the
		/// new one is complete.
		/// </summary>
		public static void ChangeFile(string newFile, string srcFile)
		{
			File.Copy(newFile, srcFile, true);
			File.Delete(newFile);
		}

		#endregion

		#region 图片

		/// <summary>
		/// Writes the decoded Base64 image bytes to path as they are, keeping their format.
		/// </summary>
		public static void Base64StringToImage(string base64, string path)
		{
			File.WriteAllBytes(path, Convert.FromBase64String(base64));
		}

		/// <summary>
		/// Makes the seal image's white background transparent before stamping: every pixel whose
		/// red, green and blue are all above 240 becomes transparent. The result is written as PNG
		/// to a new temp file, whose path is returned; the file at picPath is left as it is.
		/// </summary>
		public static string transportPic(string picPath)
		{
			string outPath = createTempFile("png");
			using (Bitmap source = new Bitmap(picPath))
			using (Bitmap bmp = new Bitmap(source.Width, source.Height, PixelFormat.Format32bppArgb))
			{
				using (Graphics g = Graphics.FromImage(bmp))
				{
					g.DrawImage(source, 0, 0, source.Width, source.Height);
				}
				for (int y = 0; y < bmp.Height; y++)
				{
					for (int x = 0; x < bmp.Width; x++)
					{
						Color c = bmp.GetPixel(x, y);
						if (c.R > 240 && c.G > 240 && c.B > 240)
						{
							bmp.SetPixel(x, y, Color.Transparent);
						}
					}
				}
				bmp.Save(outPath, ImageFormat.Png);
			}
			return outPath;
		}

		/// <summary>
		/// Writes to outFile the seal image at copySinPic with a caption under it: the
		/// certificate's common name and today's date. The caption strip is as wide as the seal
		/// (imageOr) and a quarter of its height.
		/// </summary>
		public static void AndStrToPic(X509Certificate2 cert, iTextSharp.text.Image imageOr, string copySinPic, string outFile)
		{
			string strCN = cert.GetNameInfo(X509NameType.SimpleName, false);
			string captionFile = createTempFile("png");
			try
			{
				using (Bitmap bt = new Bitmap(Convert.ToInt32(imageOr.Width), Convert.ToInt32(imageOr.Height / 4), PixelFormat.Format32bppArgb))
				{
					using (Graphics g = Graphics.FromImage(bt))
					using (Font font = new Font("Calibri", 9f))
					using (StringFormat format = new StringFormat())
					{
						format.LineAlignment = StringAlignment.Center;
						format.Alignment = StringAlignment.Center;
						PointF pt = new PointF(imageOr.Width / 2f, imageOr.Height / 8f);
						g.DrawString(strCN + "\n" + DateTime.Now.ToShortDateString(), font, Brushes.Black, pt, format);
					}
					bt.Save(captionFile, ImageFormat.Png);
				}
				new PRIDEVIOEnDe().StitchImages(new List<string> { copySinPic, captionFile }, "Vertically", outFile);
			}
			finally
			{
				File.Delete(captionFile);
			}
		}

		/// <summary>
		/// Joins the images into one PNG at outFile, in list order: "Vertically" stacks them top to
		/// bottom, any other direction puts them side by side, left to right.
		/// </summary>
		public void StitchImages(List<string> files, string direction, string outFile)
		{
			bool vertical = "Vertically".Equals(direction);
			List<Bitmap> images = new List<Bitmap>();
			try
			{
				int width = 0;
				int height = 0;
				foreach (string file in files)
				{
					Bitmap img = new Bitmap(file);
					images.Add(img);
					width = vertical ? Math.Max(width, img.Width) : width + img.Width;
					height = vertical ? height + img.Height : Math.Max(height, img.Height);
				}
				using (Bitmap result = new Bitmap(width, height, PixelFormat.Format32bppArgb))
				{
					using (Graphics g = Graphics.FromImage(result))
					{
						int offset = 0;
						foreach (Bitmap img in images)
						{
							g.DrawImage(img, vertical ? 0 : offset, vertical ? offset : 0, img.Width, img.Height);
							offset += vertical ? img.Height : img.Width;
						}
					}
					result.Save(outFile, ImageFormat.Png);
				}
			}
			finally
			{
				foreach (Bitmap img in images)
				{
					img.Dispose();
				}
			}
		}

		#endregion
	}
}
