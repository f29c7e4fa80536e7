/*
 * Plain data holder for an API key record: number, uid, note and creation date.
 */
using System;

namespace Lesenka
{
    public class TelegramAPI
    {
        public int keyApi { get; set; }
        public string uidApi { get; set; }
        public string noteApi { get; set; }
        public DateTime dateCreate { get; set; }
    
        public TelegramAPI()
        {
        }
    }
}
