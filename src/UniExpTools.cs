using System;
using System.Collections.Generic;
using System.Threading;

namespace UniExpTools
{
    public class UniExpTools
    {
        /// <summary>
        /// Fills Pairs with the Key:Value pairs of Content, separated by ';'; the value is all after the first ':'
        /// </summary>
        public void GetPairs(Dictionary<string, string> Pairs, string Content)
        {
            Pairs.Clear();
            foreach (string Part in Content.Split(';'))
            {
                int i = Part.IndexOf(':');
                if (i >= 0)
                    Pairs[Part.Substring(0, i).Trim()] = Part.Substring(i + 1).Trim();
            }
        }

        /// <summary>
        /// Waits until any one of the conditions holds, or StopAll is Yes
        /// </summary>
        public void WaitForAnyCondition(Dictionary<string, string> Variables, List<string> Conditions)
        {
            DateTime Start = DateTime.Now;
            while (!AnyConditionHolds(Variables, Conditions, Start))
                Thread.Sleep(100);
        }

        /// <summary>
        /// True when StopAll is Yes or all pairs of any one condition hold; WaitForTime counts from Start
        /// </summary>
        public bool AnyConditionHolds(Dictionary<string, string> Variables, List<string> Conditions, DateTime Start)
        {
            if (Variables.ContainsKey("StopAll") && (Variables["StopAll"] == "Yes"))
                return true;
            Dictionary<string, string> Condition = new Dictionary<string, string>();
            foreach (string c in Conditions)
            {
                GetPairs(Condition, c);
                bool Holds = true;
                foreach (string k in Condition.Keys)
                    Holds = Holds && PairHolds(Variables, k, Condition[k], Start);
                if (Holds)
                    return true;
            }
            return false;
        }

        private bool PairHolds(Dictionary<string, string> Variables, string k, string s, DateTime Start)
        {
            if (k == "WaitForTime")
                return (DateTime.Now - Start).TotalSeconds >= Convert.ToDouble(s);
            if (!Variables.ContainsKey(k))
                return false;
            if (s.StartsWith("<"))
                return Convert.ToDouble(Variables[k]) < Convert.ToDouble(s.Substring(1));
            if (s.StartsWith(">"))
                return Convert.ToDouble(Variables[k]) > Convert.ToDouble(s.Substring(1));
            return Variables[k] == (s.StartsWith("=") ? s.Substring(1) : s);
        }
    }
}
