/*
 * Reads a license file from App_Data and checks its RSA signature against a public key built into
 * the class. GetLicense returns null for a missing file, fewer than three lines, an unparseable
 * date, malformed base64 or a failed signature. Otherwise it returns a License that reports
 * whether the version is limited and whether today is past the expiry date.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web.Hosting;

namespace dorteRo.BO
{
    /// <summary>
    /// 授權: ~/App_Data/License.lic 三行 (版本 Full 或 Limit、到期日 yyyy/MM/dd、前兩行的 RSA-SHA256 簽章 base64),
    /// 以發行者公鑰驗證. 沒有檔案或簽章不符時沒有授權.
    /// </summary>
    public class LicenseInfo
    {
        /// <summary>
        /// Base64 RSA modulus of the public key. The exponent, 65537, is supplied separately as the
        /// bytes 1, 0, 1 when the key is imported.
        /// </summary>
        private const string PublicModulus = "7sPB+XI5y2rAPa/DAD6BXj0SgqpJ9yOGk/SBzocVeLCLKhADw9T04wyMuRcu9NpPI4XHYbhdBGPbdKPzf2M0m/t5pFAPGmq8AZrl/AFset3zxuGbqBNwlBoXFHKcx4Wcz4GJSScs4yYRjJh8oV17rtV9Wh+EPlyRyoyPtaivUMAIj9NLWXbhx8ZnQtJ7lyiNrOT+W/Rpsq8YKNARzqdT3XUetXgLrg30nNtm7oIM5bKDBpH64Bgsnpdq/b3joc1qoR84PdH6SQM7UbKdnx6grsySiJSutxIeKNW+bMP/t8n/bGdYstprdydaWCdRMoi571cBkFdPdRVHF1Xvpha+7w==";

        public class License
        {
            private readonly DateTime expireDate;

            public License(bool isLimitVersion, DateTime expireDate)
            {
                IsLimitVersion = isLimitVersion;
                this.expireDate = expireDate;
            }

            public bool IsLimitVersion { get; private set; }

            public bool IsOverTimeInterval()
            {
                // Compares dates only, so the expiry day itself still counts as valid and the
                // license lapses from the following day.
                return DateTime.Now.Date > expireDate;
            }
        }

        public static License GetLicense()
        {
            string path = HostingEnvironment.MapPath("~/App_Data/License.lic");
            if (!File.Exists(path))
                return null;

            string[] lines = File.ReadAllLines(path);
            DateTime expireDate;
            if (lines.Length < 3 || !DateTime.TryParseExact(lines[1].Trim(), "yyyy/MM/dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out expireDate))
                return null;

            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportParameters(new RSAParameters { Modulus = Convert.FromBase64String(PublicModulus), Exponent = new byte[] { 1, 0, 1 } });
                // The signed bytes are the trimmed first two lines joined by a single newline and
                // encoded as UTF-8. Extra spaces or Windows line endings in the file therefore do
                // not affect the check.
                byte[] data = Encoding.UTF8.GetBytes(lines[0].Trim() + "\n" + lines[1].Trim());
                try
                {
                    if (!rsa.VerifyData(data, CryptoConfig.MapNameToOID("SHA256"), Convert.FromBase64String(lines[2].Trim())))
                        return null;
                }
                catch (FormatException)
                {
                    return null;
                }
            }

            // Only a first line of exactly Limit marks the limited version; any other signed text,
            // including Full, yields the unlimited one.
            return new License(lines[0].Trim() == "Limit", expireDate);
        }
    }
}
