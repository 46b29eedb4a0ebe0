using Tallavel.Access.BusinessLogic.Other;
using System;
using System.IO;

namespace Tallavel.Access.BusinessLogic
{
    /// <summary>
    /// This class provides access to all global requried variables
    /// </summary>
    public static class Globals
    {
        public const string ContactDndSuffix = "dnd";
        public const string ContactRedirSuffix = "redir";

        public const string DoorOpenerSuffix = "door";
        public const string DoorLightSuffix = "light";

        /// <summary>
        /// Application data folder on the local machine
        /// </summary>
        public static string GetLocalDataFolder(AppType appType)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Tallavel\" + (appType == AppType.Asht ? "ASHT" : "ASC") + " 170");
        }
    }
}
