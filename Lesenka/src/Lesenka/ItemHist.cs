/*
 * Holds one history record of a ladder run: when it happened, a note, an amount and a copy of the
 * ItemLesenka settings, which ToString renders as a multi-line text block.
 */
using System;
using System.Text;

namespace Lesenka
{
    public class ItemHist
    {
        public DateTime date;
        public string note;
        public decimal sum;
        public ItemLesenka para = new ItemLesenka();
    
        public ItemHist()
        {
            date = DateTime.Now;
            note = "";
            sum = 0;
        }
    
        public override string ToString()
        {
            // The lot currency is Val1 when strateg is 0, else Val2, and is swapped when orderUp
            // is false: strateg 0 with orderUp false gives Val2.
            string lot = para.strateg == 0 ? para.Val1 : para.Val2;
            if (!para.orderUp) { lot = lot == para.Val1 ? para.Val2 : para.Val1; }
    
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"firstStep = {para.firstStep}");
            sb.AppendLine($"orderStep = {para.orderStep}");
            sb.AppendLine($"plusStep = {para.plusStep}");
            sb.AppendLine($"martingale = {para.martingale}");
            sb.AppendLine($"depositOrder = {para.depositOrder} {lot}");
            sb.AppendLine($"limitDeposit = {para.limitDeposit} {(para.strateg == 0 ? para.Val1 : para.Val2)}");
            sb.AppendLine($"up {(para.strateg == 0 ? para.Val1 : para.Val2)}");
            sb.AppendLine($"profit = {para.profit}");
            sb.AppendLine($"trailing = {para.trailing}");
            sb.AppendLine($"use BNB = {para.komsaFromBNB}");
            return sb.ToString();
        }
    }
}
