using System;
using System.Text;
using System.Security.Cryptography;

namespace Tools
{
  public static class Sha1
  {
    /// <summary>
    /// Returns the SHA-1 digest as 40 lowercase hex characters. Text is ASCII-encoded, so non-ASCII
    /// characters become '?' before hashing.
    /// </summary>
    public static string ComputeHash(string text)
    {
      byte[] byteArray = Encoding.ASCII.GetBytes(text);
      byte[] hashValue = new SHA1Managed().ComputeHash(byteArray);
      return BitConverter.ToString(hashValue).Replace("-", string.Empty).ToLowerInvariant();
    }

    public static string ComputeHash(string plainTextString, string salt, bool saltFirst = false)
   {
    // Use a SHA1 hash algorithm.
     SHA1Managed HashTool = new SHA1Managed();

     // Encode the salt and string as an array of ASCII
     // (each ASCII character = 8 bits i.e. 1 byte).
     Byte[] btSalt = Encoding.ASCII.GetBytes(salt);
     Byte[] btPlainString = Encoding.ASCII.GetBytes(plainTextString);

    Byte[] btBufferToHash;

    // saltFirst decides byte order: "pw" with salt "s" hashes "pws" by default and "spw" when
    // true, so both sides of a comparison must pass the same flag.
    if(saltFirst)
    {
      // Convert the two byte arrays into one.
      btBufferToHash = AppendByteArray(btSalt, btPlainString);
    }
    else
    {
      // Convert the two byte arrays into one.
      btBufferToHash = AppendByteArray(btPlainString, btSalt);
    }

     // Create a Hash.  
     Byte[] btHashedValue = HashTool.ComputeHash(btBufferToHash);

     // Return the encoded array as a string using BitConverter
     // and trimming the hypens.
     return BitConverter.ToString(btHashedValue).Replace("-", string.Empty).ToLowerInvariant();
   }

		//Generate the Salt
		private static byte[] GenerateSalt(int saltSize)
		{
			RNGCryptoServiceProvider rngManager = new RNGCryptoServiceProvider();
			byte[] saltInBytes = new byte[saltSize];
			rngManager.GetBytes(saltInBytes);
			return saltInBytes;
		}

		//Write the function for concatenation
		private static byte[] AppendByteArray(byte[] byteArray1, byte[] byteArray2)
		{
			byte[] byteArrayReturned = new byte[byteArray1.Length + byteArray2.Length];
			for (int loopCounter = 0; loopCounter < byteArray1.Length; loopCounter++)
			{
				byteArrayReturned[loopCounter] = byteArray1[loopCounter];
			}
			for (int loopCounter = 0; loopCounter < byteArray2.Length; loopCounter++)
			{
				byteArrayReturned[byteArray1.Length + loopCounter] = byteArray2[loopCounter];
			}
			return byteArrayReturned;
		}
	}
}
