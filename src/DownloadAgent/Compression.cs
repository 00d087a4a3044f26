using System.Windows.Forms;
using System.IO;

using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;


namespace CYVETO.DownloadAgent
{
    /// <summary>
    /// Unpacks zip archives held in memory, such as the zipped copies the server offers next to
    /// .dll, .exe and .pdt files.
    /// </summary>
    public class Compression
    {
        /// <summary>
        /// decompress a byte buffer in memory
        /// </summary>
        /// <param name="inBuffer">byte[] - buffer to decompress</param>
        /// <param name="password">string - password to use for buffer</param>
        /// <returns>the decompressed bytes</returns>
        public static byte[] DecompressByteArray(byte[] inBuffer, string password = null)
        {
            // Stays null only if an exception leaves the method; an archive with no entries gives
            // an empty array.
            byte[] outBuffer = null;

            // ok, let's decompress the file
            using (MemoryStream memStream = new MemoryStream(inBuffer))
            {
                using (ZipInputStream zipStream = new ZipInputStream(memStream))
                {
                    //set teh password
                    zipStream.Password = password;
                    
                    //need to get a directory entry
                    ZipEntry entry;

                    // Every entry is appended to this one stream, so an archive with several
                    // entries comes back as one concatenated byte array.
                    MemoryStream outStream = new MemoryStream();
                    try
                    {
                        // for each entry
                        while ((entry = zipStream.GetNextEntry()) != null)
                        {
                            // only if there is a size in the zip
                            if (entry.Size > 0)
                            {
                                // now read the zip file
                                byte[] data = new byte[2048];

                                // Read returns 0 at the end of the current entry, which ends the
                                // loop; buffer chunks are 2048 bytes.
                                while (true)
                                {
                                    int size = zipStream.Read(data, 0, data.Length);

                                    if (size > 0)
                                    {
                                        outStream.Write(data, 0, size);
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                        }

                        outStream.Flush();
                        // ToArray copies the whole content whatever the position, so resetting it
                        // here does not change the result.
                        outStream.Position = 0;

                        outBuffer = outStream.ToArray();
                        outStream.Close();
                    }
                    finally
                    {
                        // Disposing after Close is harmless, and the finally still releases the
                        // stream when reading the archive throws.
                        outStream?.Dispose();
                    }

                    

                    zipStream.Close();
                }

                memStream.Close();
            }

            return outBuffer;
        }
    }
}
