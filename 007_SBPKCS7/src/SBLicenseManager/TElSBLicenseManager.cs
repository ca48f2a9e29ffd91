/*
 * Stores a license key, given directly or read from a file, and passes any non-empty key on to the
 * global SBUtils license setter. Setting the file property reads the file's bytes, converts them
 * to a string and sends that string through the key setter, so the key property then holds the
 * file's contents.
 */
using System;
using System.IO;

namespace SBLicenseManager
{

    public class TElSBLicenseManager : SBUtils.TSBControlBase
    {

        private string FLicenseKey;
        private string FLicenseKeyFile;

        private void SetLicenseKey(String Value)
        {
            // Setting the same value again does nothing, so the global key is not re-applied.
            if (SBUtils.__Global.CompareStr(Value, FLicenseKey) != 0)
            {
                // A null or empty key is stored here but not passed on to SBUtils.
                if ((Value != null ? Value.Length : 0) > 0)
                    SBUtils.__Global.SetLicenseKey(Value);
                FLicenseKey = Value;
            }
        }

        private void SetLicenseKeyFile(String Value)
        {
            if (SBUtils.__Global.CompareStr(Value, FLicenseKeyFile) != 0)
            {
                if ((Value != null ? Value.Length : 0) > 0)
                {
                    FileStream fs = new FileStream(Value, FileMode.Open, FileAccess.Read);
                    byte[] buf = null;
                    try
                    {
                        SBUtils.__Global.SetLength(ref buf, (int)fs.Length);
                        fs.Read(buf, 0, buf != null ? buf.Length : 0);
                    }
                    finally
                    {
                        // Closing in finally releases the file handle even if sizing or reading
                        // the buffer throws.
                        fs.Close();
                    }
                    SetLicenseKey(SBUtils.__Global.StringOfBytes(buf));
                }
                // The file name is recorded only after the key has been read and applied.
                FLicenseKeyFile = Value;
            }
        }

        public TElSBLicenseManager()
            : base()
        {
            FLicenseKey = "";
            FLicenseKeyFile = "";
        }

        /// <summary>
        /// This is the license key you have to specify to unlock the component features.
        /// </summary>
        public string LicenseKey
        {
            get
            {
                return FLicenseKey;
            }
            set
            {
                SetLicenseKey(value);
            }
        }

        /// <summary>
        /// This is the file name with the license key, the alternative way to specify it.
        /// </summary>
        public string LicenseKeyFile
        {
            get
            {
                return FLicenseKeyFile;
            }
            set
            {
                SetLicenseKeyFile(value);
            }
        }
    }

}
