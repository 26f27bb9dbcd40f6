/*
 * Pairs a runtime Type with a name and a known-type flag.
 */
using System;

namespace WindowsPhoneCommands
{
    public class AssembliesTypes
    {
        public Type Type { get; set; }
        public string Name { get; set; }
        public bool KnownType { get; set; }
    }
}
