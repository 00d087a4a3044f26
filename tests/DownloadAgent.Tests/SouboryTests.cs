using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using CYVETO.DownloadAgent;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace CYVETO.DownloadAgent.Tests
{
    public class SouboryTests
    {
        private static byte[] zazipuj(string jmeno, byte[] data)
        {
            MemoryStream ms = new MemoryStream();
            using (ZipOutputStream zip = new ZipOutputStream(ms))
            {
                zip.PutNextEntry(new ZipEntry(jmeno));
                zip.Write(data, 0, data.Length);
            }
            return ms.ToArray();
        }

        [Fact]
        public void DecompressByteArray_RozbaliZip()
        {
            byte[] data = Encoding.UTF8.GetBytes(new string('x', 5000) + "konec");

            Assert.Equal(data, Compression.DecompressByteArray(zazipuj("a.dll", data)));
        }

        [Fact]
        public void SaveFileToDisk_ZalozisAdresarRozbaliANastaviCas()
        {
            string cil = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "DllClient", "a.dll");
            byte[] data = Encoding.UTF8.GetBytes("obsah knihovny");
            DateTime cas = new DateTime(2024, 3, 5, 14, 7, 9);

            int velikost = cClientAgent.SaveFileToDisk(cil, zazipuj("a.dll", data), cas, true);

            Assert.Equal(data.Length, velikost);
            Assert.Equal(data, File.ReadAllBytes(cil));
            Assert.Equal(cas, File.GetLastWriteTime(cil));
        }

        [Fact]
        public void CopyCipher_ProxyDesifrujeCoZasifroval()
        {
            CopyCipher sifra = new CopyCipher("proxy");
            string zasifrovano = sifra.Encrypt("domena\\uzivatel<<<<>>>>heslo");

            Assert.NotEqual("domena\\uzivatel<<<<>>>>heslo", zasifrovano);
            Assert.Equal("domena\\uzivatel<<<<>>>>heslo", new CopyCipher("proxy").Decrypt(zasifrovano));
            Assert.Equal("domena\\uživatel<<<<>>>>žluťoučký kůň", sifra.Decrypt(sifra.Encrypt("domena\\uživatel<<<<>>>>žluťoučký kůň")));
        }

        [Fact]
        public void cFileInfo_PrejdeBinaryFormatteremVcetneMilisekund()
        {
            cFileInfo puvodni = new cFileInfo() { Buffer = new byte[] { 1, 2, 3 }, HashVerze = "1.2.3.4", LastWriteTime = new DateTime(2024, 3, 5, 14, 7, 9, 250) };
            MemoryStream ms = new MemoryStream();
            new BinaryFormatter().Serialize(ms, puvodni);
            ms.Position = 0;

            cFileInfo prenesene = (cFileInfo)new BinaryFormatter().Deserialize(ms);

            Assert.Equal(puvodni.Buffer, prenesene.Buffer);
            Assert.Equal("1.2.3.4", prenesene.HashVerze);
            Assert.Equal(puvodni.LastWriteTime, prenesene.LastWriteTime);
        }
    }
}
