/*
 * Builds status texts for Telegram and hands them to the hub as a command dictionary. SendJob
 * assembles a report of a finished cycle from the filled orders, querying Work_Job for each
 * order's creation time and for the last 24 hours of profit, then passes the text to SendTelegram.
 * SendTelegramOrder sends a one-line fill notice the same way. Exceptions raised while building or
 * sending are caught and only logged.
 */
using Lesenka.Bot;
using static Lesenka.Bot.Worker;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Lesenka
{
    public class SR
    {
        /// <summary>
        /// Has to be assigned before any send; while it is null the call in SendTelegram throws,
        /// and the message is only logged, not delivered.
        /// </summary>
        public static MyHub MyHUB;
        public static void SendTelegram(string message)
        {
            Dbg _log = new Dbg(message);
            try
            {
                SerializableDictionary<string, string> command = new SerializableDictionary<string, string>();
                command.Add("CommandForServer", "SendTelegram");
                command.Add("TextTelegram", message);

                MyHUB.RunToServer_HUB(command);

                Dbg.StatLog.Debug($@"SendTelegram
{message}");
            }
            catch (Exception e)
            {
                _log.SendLogExept(e);
            }
        }
        private static string Smex()
        {
            return char.ConvertFromUtf32(0x1F601);
        }
        private static string Em(int key)
        {
            return char.ConvertFromUtf32(key);
        }
        public static void SendJob(int keyWork, SettingWork setting, List<JobCalc> job, decimal profit)
        {
            
            Dbg _log = new Dbg(job);
            StringBuilder sb = new StringBuilder();
            try
            {
                string em = Smex() + Smex() + Smex();
                sb.AppendLine($"{em} {setting.Description} {em}");
                sb.AppendLine($"Задействованы ордера {setting.SideNormal}");
                // Main ladder orders are those on side SideNormal at level 0 or higher with some
                // quantity filled, listed by ascending level; unfilled orders are left out.
                List<JobCalc> lst = job.Where(t => t.Side == setting.SideNormal & t.Level >= 0 & t.QuantityFilled > 0).OrderBy(x => x.Level).ToList();
                foreach (var order in lst)
                {
                    // Each line costs one database query for the order's CreateTime, which is read
                    // as UTC and converted to local time before formatting.
                    sb.AppendLine($"{MyProg.sqlBot.GetScalarDateTime($@"Select CreateTime From Work_Job Where ClientOrderId = @ClientOrderId", new Dictionary<string, object>() { { "@ClientOrderId", order.ClientOrderId } }, false).ConvertTimeFromUtc().ToString103()} q={order.Quantity.ToStringTrim()} p={order.Price.ToStringTrim()}");
                }

                // Level -1 marks averaging orders; their heading is written only when at least one
                // of them has a fill.
                lst = job.Where(t => t.Side == setting.SideNormal & t.Level == -1 & t.QuantityFilled > 0).OrderBy(x => x.Level).ToList();
                if (lst.Count > 0)
                {
                    sb.AppendLine($"Задействованы ордера усреднения {setting.SideNormal}");
                    foreach (var order in lst)
                    {
                        sb.AppendLine($"{MyProg.sqlBot.GetScalarDateTime($@"Select CreateTime From Work_Job Where ClientOrderId = @ClientOrderId", new Dictionary<string, object>() { { "@ClientOrderId", order.ClientOrderId } }, false).ConvertTimeFromUtc().ToString103()} q={order.Quantity.ToStringTrim()} p={order.Price.ToStringTrim()}");
                    }
                }

                sb.AppendLine($"Откупные ордера {setting.SideOtkup}");
                // SideOtkup orders are listed at every level, as long as something is filled.
                lst = job.Where(t => t.Side == setting.SideOtkup & t.QuantityFilled > 0).OrderBy(x => x.Level).ToList();
                foreach (var order in lst)
                {
                    sb.AppendLine($"{MyProg.sqlBot.GetScalarDateTime($@"Select CreateTime From Work_Job Where ClientOrderId = @ClientOrderId", new Dictionary<string, object>() { { "@ClientOrderId", order.ClientOrderId } }, false).ConvertTimeFromUtc().ToString103()} q={order.Quantity.ToStringTrim()} p={order.Price.ToStringTrim()}");
                }

                sb.AppendLine();
                sb.AppendLine($"{Em(0x1F44D)} Профит {profit.ToStringTrim()}");

                // Sums Profit over positive level-0 rows of this work and side created in the past
                // day; the cutoff is converted to UTC to match CreateTime. With no matching rows
                // SUM yields NULL, which arrives as DBNull and is shown as 0.
                DataTable profitDay = MyProg.sqlBot.GetDataTable($@"Select SUM([Profit]) as Prof, SUM(1) as CountSession 
From [Work_Job] Where CreateTime > @Date AND [keyWork] = @keyWork AND [Profit] > 0 AND [Level] = 0 AND [Side] = @Side", new Dictionary<string, object>() { { "@Date", DateTime.Now.AddDays(-1).ConvertTimeToUtc() }, { "@keyWork", keyWork }, { "@Side", (int)setting.SideNormal } }, "myDataTable", false);
                sb.AppendLine($"{Em(0x1F550)} Доход за 24 часа {(profitDay.Rows[0]["Prof"] is DBNull ? 0 : Convert.ToDecimal(profitDay.Rows[0]["Prof"])).ToStringTrim()}");

            }
            catch (Exception e)
            {
                _log.SendLogExept(e);
            }


            // Sent even after an exception, so a report that failed part way still goes out with
            // the lines built so far.
            SendTelegram(sb.ToString());
        }

        /// <summary>
        /// The text about one order's fill, sent like SendJob's; it never throws into the worker.
        /// </summary>
        public static void SendTelegramOrder(JobCalc job)
        {
            Dbg _log = new Dbg(job);
            try
            {
                SendTelegram($"{job.Symbol} {job.Side} {job.Type} уровень {job.Level}: исполнено {job.QuantityFilled.ToStringTrim()} из {job.Quantity.ToStringTrim()} p={job.Price.ToStringTrim()}");
            }
            catch (Exception e)
            {
                _log.SendLogExept(e);
            }
        }
    }
}
