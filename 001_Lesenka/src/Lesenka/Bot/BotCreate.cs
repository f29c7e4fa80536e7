namespace Lesenka.Bot
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;

    public class BotCreate
    {
        /// <summary>
        /// Cache of one client per exchange id, shared by every form in the process.
        /// </summary>
        static readonly Dictionary<int, IBot> ListBot = new Dictionary<int, IBot>();

        /// <summary>
        /// Id 0 builds a Binance client and id 1 a HitBTC client. Any exception is logged and the
        /// method returns null.
        /// </summary>
        public static IBot CreateBot(int idBirga, Form frm)
        {
            Dbg dbg = new Dbg(idBirga, frm);
            IBot objBot = null;
            try
            {
                var Conn = from x in ListBot
                           where x.Key == idBirga
                           select x;

                // A cached client is returned as is, so the form passed in does not get a second
                // Closing handler for it.
                if (Conn.ToList().Count == 1)
                {
                    var con = Conn.ToList()[0];
                    return con.Value;
                }
                else
                {
                    using (RSAEncryption rsa = new RSAEncryption())
                    {
                        // The API key is decrypted with the stored public key. The secret is
                        // passed still encrypted.
                        rsa.LoadPublicFromXml(MyProg.SettingKey.Data.Key_Public);

                        if (idBirga == 0)
                            objBot = new BotBinance(rsa.DecsryptionString(MyProg.SettingKey.Data.keyApiCryptRSABinance), MyProg.SettingKey.Data.YOURSECRETCrypt_Binance);
                        else if (idBirga == 1)
                            objBot = new Hitbtc.BotHitbtc(rsa.DecsryptionString(MyProg.SettingKey.Data.keyApiCryptRSAHitBtc), MyProg.SettingKey.Data.YOURSECRETCrypt_HitBtc, false);
                    }

                    if (objBot != null)
                    {
                        frm.Closing += (snd, arg) =>
                       {
                           // The keys are copied first because removing from a dictionary while
                           // enumerating it throws.
                           foreach (int key in ListBot.Keys.ToList())
                           {
                               if ((ListBot[key] is BotBinance && idBirga == 0) ||
                                    (ListBot[key] is Hitbtc.BotHitbtc && idBirga == 1))
                               {
                                   ListBot[key].Dispose();
                                   ListBot.Remove(key);
                               }

                           }
                       };
                    }

                    // Add throws if the id is already present, which sends that exception to the
                    // log.
                    ListBot.Add(idBirga, objBot);
                }

            }
            catch (Exception ex)
            {
                dbg.SendLogExept(ex);
            }

            return objBot;
        }
    }
}
