using System.Collections.Generic;
using System.IO;

namespace UniExpQuestionnaire
{
    /// <summary>
    /// A questionnaire read from a file: a Name line and one line a question (Question, Variable and, for a choice, Options)
    /// </summary>
    public class UniExpQuestionnaire
    {
        public string Name = "";
        public string VariableNames = "";
        public List<Dictionary<string, string>> Questions = new List<Dictionary<string, string>>();

        public void ReadQuestionnaire(string FileName)
        {
            UniExpTools.UniExpTools MyTools = new UniExpTools.UniExpTools();
            foreach (string Line in File.ReadAllLines(FileName))
            {
                Dictionary<string, string> Entry = new Dictionary<string, string>();
                MyTools.GetPairs(Entry, Line);
                if (Entry.ContainsKey("Name"))
                    Name = Entry["Name"];
                else if (Entry.ContainsKey("Question") && Entry.ContainsKey("Variable"))
                {
                    Questions.Add(Entry);
                    VariableNames += (VariableNames == "" ? "" : ",") + Entry["Variable"];
                }
            }
        }
    }
}
