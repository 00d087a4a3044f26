/*
 * Encrypts and decrypts strings with TripleDES, using a fixed key and IV chosen by the constructor
 * argument. Encrypt turns UTF-8 text into ciphertext and returns it as Base64, and Decrypt
 * reverses those steps. For any argument other than "sso" or "proxy", desKey and desIV stay null.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
namespace CYVETO.DownloadAgent
{
	public class CopyCipher
	{
		private byte[] desKey;
		private byte[] desIV;
        private ASCIIEncoding asce = new ASCIIEncoding();
	    /// <summary>
	    /// 128 bits equals the 16-byte ASCII keys assigned in the constructor.
	    /// </summary>
	    private int keySize=128;

        public CopyCipher(String jakyKlic)
        {
            if (jakyKlic == "sso")
            {
                // Sixteen ASCII characters give a 16-byte key, and eight give an 8-byte IV, which
                // is the TripleDES block size.
                this.desKey = asce.GetBytes("SSOKEYPLACEHOLD1");//16B
                this.desIV = asce.GetBytes("SSOIVPH1");//8
               
            }
            else if (jakyKlic == "proxy")
            {
                this.desKey = asce.GetBytes("PROXYKEYPLACEHO1"); //16B
                this.desIV = asce.GetBytes("PRXIVPH1");//8            
            }
        }

	
		public String Encrypt(String data)
		{
			// Null and empty input both yield "", so Decrypt gives "" back for them.
			if(data==null || data=="")
				return "";
            
            
            MemoryStream memStream = new MemoryStream();
            byte[] input = Encoding.UTF8.GetBytes(data);
            
			TripleDES alg = new TripleDESCryptoServiceProvider();
		    alg.KeySize = this.keySize;
            
		    CryptoStream cryptoStream = new CryptoStream(memStream, alg.CreateEncryptor(desKey, this.desIV), CryptoStreamMode.Write);

            cryptoStream.Write(input, 0, input.Length);
            cryptoStream.FlushFinalBlock();

            // After FlushFinalBlock, Position is the padded ciphertext length. With the default
            // PKCS7 padding, 5 input bytes give 8 and 8 input bytes give 16. The buffer must be
            // read before Close, because closing the CryptoStream also closes memStream.
            byte[] dataB = new byte[memStream.Position];
            memStream.Position = 0;
            memStream.Read(dataB, 0, dataB.Length);

            cryptoStream.Close();

            return Convert.ToBase64String(dataB, 0, dataB.Length);
		}
		
		
		public String Decrypt(String data)
		{
			if(data==null || data=="")
				return "";
		
			
			// Text that is not valid Base64 throws FormatException.
			byte[] bytes = Convert.FromBase64String(data);
		
			
			MemoryStream memStream = new MemoryStream(bytes.Length);
			
			TripleDES alg = new TripleDESCryptoServiceProvider();
		    alg.KeySize = this.keySize;
			
			CryptoStream cryptoStream = new CryptoStream(memStream, alg.CreateDecryptor(desKey, this.desIV), CryptoStreamMode.Read);
			
            memStream.Write(bytes, 0, bytes.Length);
			// The CryptoStream reads from memStream's current position, so the stream is rewound
			// after the write.
			memStream.Position = 0;
					
			String result = new StreamReader(cryptoStream).ReadToEnd();
			cryptoStream.Close();
			
			return result;
		}
    }
}
