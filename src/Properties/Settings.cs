/*
 * Keeps five user-scoped values between starts: the last difficulty, the timer, sound-effect and
 * music switches, and the saved grid. They are read and written through one shared instance by
 * string key.
 */
using System.Configuration;

namespace Sudoku.Properties
{
    /// <summary>
    /// The user's settings, kept per user between starts.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so calls from several threads are locked, and Default
        /// always returns this one wrapper.
        /// </summary>
        private static readonly Settings _Default = (Settings)Synchronized(new Settings());

        public static Settings Default { get { return _Default; } }

        [UserScopedSetting]
        [DefaultSettingValue("Medium")]
        public string LastDifficulty
        {
            // The indexer key must match the property name, because the base class stores the
            // value under that name.
            get { return (string)this["LastDifficulty"]; }
            // Assigning only changes the value in memory; it is written to the user's store when
            // Save is called.
            set { this["LastDifficulty"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool TimeEnabled
        {
            get { return (bool)this["TimeEnabled"]; }
            set { this["TimeEnabled"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool SFXEnabled
        {
            get { return (bool)this["SFXEnabled"]; }
            set { this["SFXEnabled"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool MusicEnabled
        {
            get { return (bool)this["MusicEnabled"]; }
            set { this["MusicEnabled"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastGridState
        {
            get { return (string)this["LastGridState"]; }
            set { this["LastGridState"] = value; }
        }
    }
}
