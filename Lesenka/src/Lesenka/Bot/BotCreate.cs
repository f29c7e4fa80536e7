/*
 * Hands out one exchange client per exchange id, shared by every form that asks for it. CreateBot
 * returns the cached client or builds one from keys in the program settings, then registers the
 * calling form as a holder. The form's Closing handler drops it, and when the last holder closes,
 * the client is disposed and uncached, so the next call builds a fresh one.
 */
namespace Lesenka.Bot
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;

    public class BotCreate
    {
        /// <summary>
        /// Clients keyed by exchange id; Add throws on a duplicate key, so there is at most one per
        /// id.
        /// </summary>
        static readonly Dictionary<int, IBot> ListBot = new Dictionary<int, IBot>();

        /// <summary>
        /// The forms that got each cached client; it is disposed when the last of them closes.
        /// </summary>
        static readonly Dictionary<int, List<Form>> Holders = new Dictionary<int, List<Form>>();

        public static IBot CreateBot(int idBirga, Form frm)
        {
            Dbg dbg = new Dbg(idBirga, frm);
            IBot objBot = null;
            try
            {
                var cached = from x in ListBot
                           where x.Key == idBirga
                           select x;

                // A cached client is shared: the form passed in holds it too (below).
                if (cached.ToList().Count == 1)
                {
                    var entry = cached.ToList()[0];
                    objBot = entry.Value;
                }
                else
                {
                    // The API key is stored RSA-encrypted and decrypted here, while the secret is
                    // passed on as stored.
                    using (RSAEncryption rsa = new RSAEncryption())
                    {
                        rsa.LoadPublicFromXml(MyProg.SettingKey.Data.Key_Public);

                        if (idBirga == (int)KeyBirga.Binance)
                            objBot = new BotBinance(rsa.DecsryptionString(MyProg.SettingKey.Data.keyApiCryptRSABinance), MyProg.SettingKey.Data.YOURSECRETCrypt_Binance);
                        else if (idBirga == (int)KeyBirga.Hitbtc)
                            objBot = new Hitbtc.BotHitbtc(rsa.DecsryptionString(MyProg.SettingKey.Data.keyApiCryptRSAHitBtc), MyProg.SettingKey.Data.YOURSECRETCrypt_HitBtc, false);
                    }

                    // An id matching neither exchange leaves objBot null, and that null is cached
                    // too, so later calls for that id return null.
                    ListBot.Add(idBirga, objBot);
                    Holders[idBirga] = new List<Form>();
                }

                // Each form that gets the client, made or cached, holds it until it closes.
                if (objBot != null && !Holders[idBirga].Contains(frm))
                {
                    Holders[idBirga].Add(frm);
                    frm.Closing += (snd, arg) =>
                   {
                       Holders[idBirga].Remove(frm);
                       if (Holders[idBirga].Count > 0) return;
                       // Keys are copied with ToList because entries are removed inside the loop.
                       // A client is disposed when its type matches the closing exchange.
                       foreach (int key in ListBot.Keys.ToList())
                       {
                           if ((ListBot[key] is BotBinance && idBirga == (int)KeyBirga.Binance) ||
                                (ListBot[key] is Hitbtc.BotHitbtc && idBirga == (int)KeyBirga.Hitbtc))
                           {
                               ListBot[key].Dispose();
                               ListBot.Remove(key);
                           }

                       }
                   };
                }

            }
            catch (Exception ex)
            {
                // The exception is logged, and objBot is returned as it stood, possibly null.
                dbg.SendLogExept(ex);
            }

            return objBot;
        }
    }
}
