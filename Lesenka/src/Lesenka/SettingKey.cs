/*
 * Holds settings classes built for `XmlSerializer`. Each secret is stored in the serialized
 * property as the output of `_crypt.EncryptString`. `[XmlIgnore]` wrapper properties pass values
 * through `EncryptString` when set and `DecryptString` when read. Callers therefore work with
 * plain values while only the transformed form reaches XML.
 */
using System;
using System.Xml.Serialization;

namespace Lesenka
{
    [Serializable]
    public class SettingKeyOld
    {
        /// <summary>
        /// Being private, `_crypt` is not written to XML. Each constructor creates it, so the
        /// wrappers still work on deserialized instances.
        /// </summary>
        private readonly MyCrypto _crypt;

        public SettingKeyOld()
        {
            // `_crypt` must be assigned before the two wrapper setters below, because they call
            // it. Setting "" through a wrapper stores whatever `EncryptString("")` returns, not an
            // empty string.
            this._crypt = new MyCrypto("crypt-key-placeholder");
            this.YOURAPIKEYCrypt = "";
            this.YOURSECRETCrypt = "";
        }
        [XmlElement]
        public string YOURSECRET { get; set; }
        [XmlElement]
        public string YOURAPIKEY { get; set; }
        [XmlElement]
        public string Key_Public { get; set; }
        [XmlElement]
        public string keyCrypt { get; set; }
        [XmlElement]
        public long myId { get; set; }
        /// <summary>
        /// Every read calls `DecryptString` on the stored value, and every write replaces the
        /// stored value.
        /// </summary>
        [XmlIgnore]
        public string YOURAPIKEYCrypt {
            get{return this._crypt.DecryptString(this.YOURAPIKEY);        }
            set{this.YOURAPIKEY = this._crypt.EncryptString(value);}
        }
        [XmlIgnore]
        public string YOURSECRETCrypt {
            get { return this._crypt.DecryptString(this.YOURSECRET); }
            set { this.YOURSECRET = this._crypt.EncryptString(value);
            }
        }
    }

    [Serializable]
    public class SettingKey
    {
        private readonly MyCrypto _crypt;
        public SettingKey()
        {
            this.keyOrg = 0;
            this._crypt = new MyCrypto("crypt-key-placeholder");
            // Here the stored properties are set directly to "". The wrappers are not used, so no
            // `EncryptString` output is produced at construction.
            this.YOURSECRET_HitBtc = "";
            this.YOURSECRET_Binance = "";
            this.Key_Public = "";
        }
        [XmlElement]
        public string YOURSECRET_Binance { get; set; }
        [XmlElement]
        public string YOURSECRET_HitBtc { get; set; }
        [XmlElement]
        public string Key_Public { get; set; }
        [XmlElement]
        public string keyApiCryptRSABinance { get; set; }
      
        [XmlElement]
        public string keyApiCryptRSAHitBtc { get; set; }
        [XmlElement]
        public long myId { get; set; }
      

        /// <summary>
        /// Without `[XmlElement]` this public read/write property is still serialized by
        /// `XmlSerializer`, as an element by default.
        /// </summary>
        public int keyOrg { get; set; }

        [XmlIgnore]
        public string YOURSECRETCrypt_HitBtc
        {
            get { return this._crypt.DecryptString(this.YOURSECRET_HitBtc); }
            set
            {
                this.YOURSECRET_HitBtc = this._crypt.EncryptString(value);
            }
        }
        [XmlIgnore]
        public string YOURSECRETCrypt_Binance
        {
            get { return this._crypt.DecryptString(this.YOURSECRET_Binance); }
            set
            {
                this.YOURSECRET_Binance = this._crypt.EncryptString(value);
            }
        }
    }
}
