/*
 * A named console command with a display color, plus a factory that returns the default set.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Core
{
    public class SavedCommand
    {
        public string Name { get; set; }
        public string Command { get; set; }
        public Color Color { get; set; }

        public SavedCommand()
        {
        }

        public SavedCommand(string name, string command, Color color)
        {
            Name = name;
            Command = command;
            Color = color;
        }

        /// <summary>
        /// Returns a new list on each call, holding one entry that sends "save-all", so callers can
        /// change it freely.
        /// </summary>
        public static List<SavedCommand> DefaultListOfSavedCommands()
        {
            var saveItem = new SavedCommand("Save", "save-all", Color.FromArgb(82, 128, 226));

            return new List<SavedCommand>
            {
                saveItem
            };
        }
    }
}
