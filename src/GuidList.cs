/*
 * Holds GUID values as string constants, and turns three of them into Guid values that code can
 * compare or pass where a Guid is needed.
 */
using System;

namespace WindowsPhoneCommands
{
    static class GuidList
    {
        /// <summary>
        /// Const strings are compile-time constants, so they can be used as attribute arguments,
        /// where a Guid object cannot.
        /// </summary>
        public const string GuidWindowsPhoneCommandsPkgString = "a3cf75eb-8637-474f-8157-810cbb7dcabe";
        public const string GuidWindowsPhoneCommandsCmdSetString = "2b8275e5-7017-49b4-9e39-ac291e8a112a";
        public const string GuidToolWindowPersistanceString = "5438a6b4-4fab-4a32-8e22-7cf82f65e556";
        public const string GuidDynamicMenuEditManifestCommandStringItemProject = "F59C9A4D-6167-4362-945A-63FCA64A0871";
        public const string GuidDynamicMenuEditManifestCommandProjectString = "0843E24D-9CE5-44AC-A9FF-8D379EE12E00";

        /// <summary>
        /// Parsed once when the class is first used. A malformed string would make that first
        /// access throw a TypeInitializationException.
        /// </summary>
        public static readonly Guid GuidWindowsPhoneCommandsCmdSet = new Guid(GuidWindowsPhoneCommandsCmdSetString);
        public static readonly Guid GuidDynamicMenuEditManifestCommandItemProjectCmdSet = new Guid(GuidDynamicMenuEditManifestCommandStringItemProject);
        public static readonly Guid GuidDynamicMenuEditManifestCommandProjectCmdSet = new Guid(GuidDynamicMenuEditManifestCommandProjectString);
    };
}
