using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// The text cipher of the downloaded data files: AES-CBC with a key derived from a passphrase in
/// code, a random IV written before the cipher text, all as Base64.
/// </summary>
public static class Encryption
{
	private const string Passphrase = "QuameVio data files";
	private static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes(Passphrase));

	public static string Encrypt(string plainText)
	{
		using (Aes aes = Aes.Create())
		{
			aes.Key = Key;
			aes.GenerateIV();
			byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText ?? string.Empty), aes.IV);
			byte[] result = new byte[aes.IV.Length + cipher.Length];
			Buffer.BlockCopy(aes.IV, 0, result, 0, aes.IV.Length);
			Buffer.BlockCopy(cipher, 0, result, aes.IV.Length, cipher.Length);
			return Convert.ToBase64String(result);
		}
	}

	/// <summary>
	/// Throws FormatException on text that is not Base64, CryptographicException on text that was
	/// not made by Encrypt.
	/// </summary>
	public static string Decrypt(string cipherText)
	{
		if (cipherText == null)
		{
			throw new ArgumentNullException("cipherText");
		}
		byte[] data = Convert.FromBase64String(cipherText.Trim());
		using (Aes aes = Aes.Create())
		{
			int ivLength = aes.BlockSize / 8;
			if (data.Length < ivLength * 2)
			{
				throw new CryptographicException("Encrypted text is too short");
			}
			aes.Key = Key;
			byte[] iv = new byte[ivLength];
			Buffer.BlockCopy(data, 0, iv, 0, ivLength);
			byte[] plain = aes.DecryptCbc(new ReadOnlySpan<byte>(data, ivLength, data.Length - ivLength), iv);
			return Encoding.UTF8.GetString(plain);
		}
	}
}
