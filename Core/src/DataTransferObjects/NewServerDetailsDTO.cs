/*
 * Carries the values a caller supplies to create a new server: its type, name, description, memory
 * amount and unit, port, folder name and EULA acceptance.
 */
using Core.Servers;
using System;

namespace Core.DataTransferObjects
{
    public class NewServerDetailsDTO
    {
        public Guid ServerTypeGuid { get; set; }
        public string? Name { get; set; }
        public string? Description { get; set; }
        public PreferredMemorySuffix PreferredMemoryPrefix { get; set; }
        public int AllocatedMemory { get; set; }
        public int Port { get; set; }
        public string? FolderName { get; set; }
        public bool AcceptEula { get; set; }
    }
}
