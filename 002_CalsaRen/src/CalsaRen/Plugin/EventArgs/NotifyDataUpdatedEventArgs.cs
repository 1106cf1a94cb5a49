/*
 * Carries one game data snapshot and a licence flag to DataUpdated subscribers; both values are
 * fixed when the object is built.
 */
using GameReaderCommon;
using SimHub.Plugins;
using System;

namespace CalsaRen.Plugin.EventArgs
{

    public class NotifyDataUpdatedEventArgs
    {
        public NotifyDataUpdatedEventArgs(GameData data, bool isLicensed)
        {
            this.Data = data;
            this.IsLicensed = isLicensed;
        }

        public GameData Data { get; }

        public bool IsLicensed { get; }
    }
}
