/*
 * Enums for the auto-update mode (install, download only or off) and for a weekday or daily check
 * schedule.
 */
using System;

namespace MiveZo.Data
{
    public enum AutoUpdateType
    {
        AutomaticInstall,
        AutomaticDownload,
        TurnOffAutomatic
    }

    [Serializable]
    public enum AutoUpdatePeriod
    {
        EverySunday,
        EveryMonday,
        EveryTuesday,
        EveryWednesday,
        EveryThursday,
        EveryFriday,
        EverySaturday,
        EveryDay
    }

}
