/*
 * A job holding a list of console commands, which are written as one semicolon-separated string.
 * ConvertStringToCommands splits that string, and ToString joins the commands back with
 * semicolons.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core.Scheduling.Scheduling
{
    public class CommandJob : ScheduledJob
    {
        public IEnumerable<string> Commands { get; set; }

        public CommandJob()
        {
            this.Commands = new List<string>();
        }

        public static IEnumerable<string> ConvertStringToCommands(string rawCommands)
        {
            try
            {
                // Split keeps empty pieces, so "say hi;;save-all" gives three commands, the middle
                // one empty. A null string ends in the catch and yields an empty sequence.
                string[] deserialized = rawCommands.Split(';');
                List<string> commands = new List<string>();
                foreach (var d in deserialized)
                {
                    commands.Add(d);
                }

                return commands;
            }
            catch (Exception)
            {
                return Enumerable.Empty<string>();
            }
        }

        public override string GetJobDisplayName()
        {
            // The plural name is used only for two or more commands.
            return this.Commands.Count() > 1 ? "Commands Job" : "Command Job";
        }

        public override string ToString()
        {
            return string.Join(";", this.Commands);
        }
    }
}
