/*
 * Connects to the master from the first three arguments (host, port, client name). It then passes
 * each non-blank line of the actions file named by the fourth argument to PerformAction and prints
 * what it returns. Content handed to ExternalProcessing is only printed, prefixed "External: ".
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Example
{
    /// <summary>
    /// Performs each line of an actions file: Example masterHost masterPort clientName actionsFile
    /// </summary>
    public class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            UniExpComponents.UniExpComponents Components = new UniExpComponents.UniExpComponents();
            Components.netw = new UniExpCommon.UniExpNetwork(args[0], Convert.ToInt32(args[1]), args[2]);
            // This one dictionary stays on Components for every line performed, so values set
            // while performing one line are still there for later lines.
            Components.GlobalVariables = new Dictionary<string, string>();
            Components.ExternalProcessing = Content => Console.WriteLine("External: " + Content);
            foreach (string Line in File.ReadAllLines(args[3]))
                if (Line.Trim() != "")
                    Console.WriteLine("Result: " + Components.PerformAction(Line));
        }
    }
}
