using System;
using System.IO;
using System.Security.Cryptography;
using System.Reflection;
using Microsoft.Win32;
using System.Text;

namespace SpmEngine
{
    /// <summary>
    /// Preserved Public properties
    /// </summary>
    public class ApplicationInfo
    {
        /// <summary>
        /// Product name.
        /// </summary>
        public static readonly string ProductName;
        /// <summary>
        /// Manufacturer.
        /// </summary>
        public static readonly string Manufacturer;
        /// <summary>
        /// Help file name.
        /// </summary>
        public static readonly string HelpFile;
        /// <summary>
        /// Version number.
        /// </summary>
        public static readonly string Version;
        /// <summary>
        /// In bespoke versions of the application this will contain a custom company name
        /// </summary>
        public static string CustomerCompany;
        /// <summary>
        /// In bespoke versions of the application this will contain a custom contact name
        /// </summary>
        public static string CustomerContact;
        /// <summary>
        /// contains verification code of SpmKeygen.
        /// </summary>
        public static string LicenseText;
        /// <summary>
        /// Activation state: 2 - activated, 0 - not activated.
        /// </summary>
        public static int Desnecil=0;
        /// <summary>
        /// Package ID
        /// </summary>
        public static int PackageID = 1;
        /// <summary>
        /// static constructor.
        /// </summary>
        static ApplicationInfo()
        {
            Manufacturer = "QualeDex";
            ProductName = "SQL Partition Manager";
            HelpFile = "spmHelp.chm";
            //get version from class
            Assembly myAssemb;
            myAssemb = Assembly.GetEntryAssembly();
            AssemblyName myAssembName = myAssemb.GetName();
            // Three-part version, for example "2.1.5" from 2.1.5.0. GetEntryAssembly is null when
            // there is no managed entry point.
            Version = myAssembName.Version.ToString(3);
        }
        /// <summary>
        /// Folder for license file
        /// </summary>
        public static string AppInfoFolder
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                  "\\" + Manufacturer + "\\" + ProductName;
            }
        }
        /// <summary>
        /// Registry Root for settings
        /// </summary>
        public static string RegistryRoot
        {
            get
            {
                return @"Software\"+Manufacturer+"\\"+ProductName+"\\";
            }
        }
        /// <summary>
        /// Отдает строку из имен для проверки подписи
        /// </summary>
        private static string CustomerHash
        {
            get
            {
                string S = string.Empty;
                if (CustomerCompany != null)
                {
                    if (CustomerCompany.Length > 10)
                        S += CustomerCompany.Substring(0, 10);
                    else
                        S += CustomerCompany;
                }
                if (CustomerContact != null)
                {
                    if (CustomerContact.Length > 10)
                        S += CustomerContact.Substring(0, 10);
                    else
                        S += CustomerContact;
                }
                // The names that are signed: up to 10 characters of company, then up to 10 of
                // contact, padded to 20. Example: "Acme" + "Bob" becomes "AcmeBob" followed by 13
                // spaces.
                return S.PadRight(20, ' ');
            }
        }
        /// <summary>
        /// Проверка активации программы
        /// </summary>
        public static void СheckActivation()
        {
            string sFile = AppInfoFolder + "\\key.lic";
            bool bExist1 = Directory.Exists(AppInfoFolder);
            bool bExist2 = false;
            if (bExist1) bExist2 = File.Exists(sFile);
            // On first run the folder and an empty key.lic are created. The empty file's write
            // time then starts the trial count in DaysForTest.
            if (!bExist1) Directory.CreateDirectory(AppInfoFolder);
            if (bExist2) СheckActivation_Body(sFile);
            else
            {
                Stream fs = File.Create(sFile);
                fs.Close();
            }
        }
        /// <summary>
        /// Проверка активации программы
        /// </summary>
        /// <param name="sFile"></param>
        private static void СheckActivation_Body(string sFile)
        {
            RSACryptoServiceProvider rsaCSP = new RSACryptoServiceProvider();
            //ключ, который используется для проверки.
            Assembly asmbl = Assembly.GetExecutingAssembly();
            using (StreamReader sr = new StreamReader(asmbl.GetManifestResourceStream("SpmEngine.public.xml")))
            {
                string sKey = sr.ReadToEnd();
                rsaCSP.FromXmlString(sKey);
            }
            //читаем ключ: 1024 байта, первые 128 - подпись.
            byte[] aByte;
            using (BinaryReader br = new BinaryReader(new FileStream(sFile, FileMode.Open, FileAccess.Read)))
            {
                // Any file that is not exactly 1024 bytes is ignored and the activation state
                // stays unchanged.
                if (br.BaseStream.Length != 1024)
                    return;
                aByte = br.ReadBytes(1024);
            }
            byte[] aSign = new byte[128];
            Array.Copy(aByte, 0, aSign, 0, aSign.Length);

            int n = 0;
            int i = 128;
            // The text part ends just after the third byte of value 255, or at the end of the
            // file. That byte is kept and becomes 0 after the inversion below.
            for (; n < 3 && i < 1024; i++)
			{
                if (aByte[i] == 255) n++;
			}
            byte[] aFile = new byte[i - 128];
            for (int j = 128; j < i; j++)
            {
                // Each stored byte is inverted (255 - b) to recover the text bytes; 255 bytes
                // become the '\0' separators.
                aFile[j - 128] = (byte)(255 - aByte[j]);
            }

            Encoding encoding = Encoding.UTF8;
            char[] chars = encoding.GetChars(aFile);
            string str = new string(chars);
            // The fields are separated by '\0': company, contact, licence text. Missing fields
            // keep their earlier values.
            string[] s1 = str.Split('\0');
            if (s1.Length >= 3)
                LicenseText = s1[2];
            if (s1.Length >= 2)
                CustomerContact = s1[1];
            if (s1.Length >= 1)
                CustomerCompany = s1[0];
            str = CustomerHash;
            byte[] aHash = encoding.GetBytes(str);
            // The 20 padded characters can encode to more than 20 bytes in UTF-8. The signed data
            // is always exactly 20 bytes, truncated here if needed.
            if (aHash.Length != 20)
            {
                byte[] temp = aHash;
                aHash = new byte[20];
                for (int j = 0; j < Math.Min(20, temp.Length); j++)
                {
                    aHash[j] = temp[j];
                }
            }
            RSAPKCS1SignatureDeformatter rsaDeformatter = new RSAPKCS1SignatureDeformatter(rsaCSP);
            // The 20-byte value is verified as if it were a SHA1 digest, which is also 20 bytes
            // long, so no hashing is done here.
            rsaDeformatter.SetHashAlgorithm("SHA1");
            bool ok = rsaDeformatter.VerifySignature(aHash, aSign);
            if (ok)
            {
                Desnecil = 2;
            }
            else
            {
                Desnecil = 0;
            }
        }
        /// <summary>
        /// Отдает количество дней для использования программы.
        /// Возвращается 0 - если срок истек.
        /// Если количество дней достигло 0, то программу уже нельзя использовать.
        /// </summary>
        /// <returns>число дней</returns>
        public static int DaysForTest()
        {
            string sFile = AppInfoFolder + "\\key.lic";
            FileInfo fi = new FileInfo(sFile);
            // Counted from key.lic's last write time, so rewriting the file resets the count.
            TimeSpan tsp = DateTime.Now- fi.LastWriteTime;
            int m = 14 - tsp.Days;
            // Example: written 3 days ago gives 11. A write time in the future gives more than 14,
            // and an age over 14 days gives a negative value; both return 0.
            if (m >= 0 && m <= 14) return m;
            return 0;
        }
    }
}
