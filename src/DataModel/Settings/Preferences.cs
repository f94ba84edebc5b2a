/*
 * Keeps the launcher's user preferences in a name-keyed dictionary behind typed properties. Each
 * getter and setter finds its key through CallerMemberName, and a setter raises PropertyChanged
 * only on a real change. Save and Load use DataModelIO with a fixed file in the settings folder.
 * Save adjusts the culture around the write and stamps ConfigVersion. Load fills a missing culture
 * and migrates older files after reading. GetGraphicsBackend and GetEdition turn the enums into
 * the string keys LauncherConfig defines.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using Shared.Helpers;
using Shared.Interfaces;

namespace Shared.DataModel.Settings
{
    public enum eEdition
    {
        Definitive,
        Classic
    }

    public enum eRenderingBackend
    {
        Vulkan,
        DX11
    }

    public sealed class Preferences : DataModelIO, IPreferences
    {
        /// <summary>
        /// Recomputed on each read from FolderHelper.SettingsFolder.
        /// </summary>
        public static String DefaultFilePath => Path.Combine(FolderHelper.SettingsFolder, "preferences.json");

        public event PropertyChangedEventHandler PropertyChanged;

        public Preferences()
        {
            // Each seed must be boxed as its property's exact type, because GetValue unboxes with
            // a cast; that is why ConfigVersion uses 1u. ConfigVersion starting at 1 makes a file
            // lacking it count as the oldest format, so both migration steps apply.
            // OverrideRenderingBackend, TestEnvUser and TestEnvPwd have no seed and read as false
            // or null until set.
            m_Store = new Dictionary<string, object>
            {
                { nameof(SelectedCulture), null },
                { nameof(WasOnboarded), false },
                { nameof(DefaultRenderingBackend), eRenderingBackend.DX11 },
                { nameof(DefaultEdition), eEdition.Definitive },
                { nameof(CacheBuster), string.Empty },
                { nameof(SendStats), true },
                { nameof(CheckForOutdatedDrivers), true },
                { nameof(DisplayFilesValidationMsg), true },
                { nameof(DisplayIncompatibleSoftwaresMsg), true },
                { nameof(DisplayModsDetectedMsg), true },
                { nameof(UseTestEnv), false },
                { nameof(DefaultToOffline), false },
                { nameof(DxDiagState), false },
                { nameof(ConfigVersion), 1u },
                { nameof(ModsWarningShown), false },
                { nameof(DataWarningShown), false }
            };
        }

        public CultureInfo SelectedCulture
        {
            get => GetValue<CultureInfo>();
            set => SetValue(value);
        }

        public string CacheBuster
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public bool WasOnboarded
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public eRenderingBackend DefaultRenderingBackend
        {
            get => GetValue<eRenderingBackend>();
            set => SetValue(value);
        }

        public bool OverrideRenderingBackend
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public eEdition DefaultEdition
        {
            get => GetValue<eEdition>();
            set => SetValue(value);
        }

        public bool SendStats
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public bool CheckForOutdatedDrivers
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public bool DisplayFilesValidationMsg
        {
            get => GetValue<bool>(); 
            set => SetValue(value);
        }

        public bool DisplayIncompatibleSoftwaresMsg
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public bool DisplayModsDetectedMsg
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public bool UseTestEnv
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public string TestEnvUser
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string TestEnvPwd
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public bool DefaultToOffline
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public bool DxDiagState
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public uint ConfigVersion
        {
            get => GetValue<uint>();
            set => SetValue(value);
        }

        public bool ModsWarningShown
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }
        
        public bool DataWarningShown
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        /// <summary>
        /// Any value outside the two members falls back to dx11, just as GetEdition falls back to
        /// definitive.
        /// </summary>
        public string GetGraphicsBackend()
        {
            switch (DefaultRenderingBackend)
            {
                case eRenderingBackend.Vulkan:
                    return LauncherConfig.RENDERING_VULKAN;
                case eRenderingBackend.DX11:
                    return LauncherConfig.RENDERING_DX11;
                default:
                    return LauncherConfig.RENDERING_DX11;
            }
        }

        public string GetEdition()
        {
            switch (DefaultEdition)
            {
                case eEdition.Definitive:
                    return LauncherConfig.EDITION_DEFINITIVE;
                case eEdition.Classic:
                    return LauncherConfig.EDITION_CLASSIC;
                default:
                    return LauncherConfig.EDITION_DEFINITIVE;
            }
        }

        /// <summary>
        /// True unless an override was set, either by the user or by migration of an old file with
        /// a non-DX11 backend.
        /// </summary>
        public bool IsUsingDefaultForRenderingBackend()
        {
            return OverrideRenderingBackend == false;
        }

        /// <summary>
        /// The original culture is restored after the write so the object in memory keeps it,
        /// though PropertyChanged fires for both swaps. Any exception is logged and reported as
        /// false.
        /// </summary>
        public bool Save()
        {
            try
            {
                var cachedCulture = SelectedCulture;

                // The null fallback sends a missing culture down the same branch as one equal to
                // the game's. Such a culture is saved as null, so a later Load picks whatever the
                // game culture is then.
                if (SelectedCulture?.Equals(LanguageHelper.GetGameCulture()) ?? true)
                {
                    SelectedCulture = null;
                }
                else
                {
                    LogHelper.Write(eLogLevel.Verbose, "Saving app locale \"{0}\"", SelectedCulture);
                }

                // Stamping the current version lets the next Load skip migration steps already
                // applied.
                ConfigVersion = s_CurrentConfigVersion;

                var result = Save(DefaultFilePath);

                SelectedCulture = cachedCulture;

                return result;
            }
            catch (Exception ex)
            {
                LogHelper.Write(eLogLevel.Error, "Failed to save settings to path \"{0}\" for reason: {1}", DefaultFilePath, ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Order matters. Example: a version-1 file with Vulkan is below 2, so the backend becomes
        /// DX11; it is also below 3, but the backend is now DX11, so no override is set. A
        /// version-2 file with Vulkan keeps Vulkan and gets OverrideRenderingBackend set, marking
        /// Vulkan as an explicit choice.
        /// </summary>
        private void CheckAndMigrateOldConfig()
        {
            if (ConfigVersion < s_ConfigVersion_ForceDefaultDX11)
            {
                DefaultRenderingBackend = eRenderingBackend.DX11;
            }

            if (ConfigVersion < s_ConfigVersion_SaveRenderingOverride && DefaultRenderingBackend != eRenderingBackend.DX11)
            {
                OverrideRenderingBackend = true;
            }
        }

        public bool Load()
        {
            try
            {
                // Clear the locale so we can tell if it was null and we need to try to load a
                // supported one, as no supported culture will have been loaded.
                SelectedCulture = null;

                // Returns false for a missing or invalid file, but the culture is still filled in
                // below.
                var result = Load(DefaultFilePath);

                // The invariant culture has an empty Name, so it is replaced by the game culture
                // just like null.
                if (string.IsNullOrEmpty(SelectedCulture?.Name))
                {
                    SelectedCulture = LanguageHelper.GetGameCulture();
                }

                // Migration runs only after a successful read, since a failed read leaves no older
                // format to convert.
                if (result == true)
                {
                    // migrate existing config?
                    CheckAndMigrateOldConfig();
                }

                return result;
            }
            catch (Exception ex)
            {
                LogHelper.Write(eLogLevel.Error, "Failed to load settings from path \"{0}\" for reason: {1}", DefaultFilePath, ex.Message);
            }

            return false;
        }

        public bool CopyFrom(Preferences item)
        {
            return DataModelIOHelpers.Copy(item, this);
        }

        public Preferences Clone()
        {
            return DataModelIOHelpers.Clone(this);
        }

        /// <summary>
        /// A missing key yields the type's default. The cast unboxes the stored object, so a value
        /// stored under a different type throws InvalidCastException.
        /// </summary>
        private TValue GetValue<TValue>([CallerMemberName] string propertyName = "")
        {
            return (TValue)m_Store.GetValueOrDefault(propertyName, default(TValue));
        }

        private void SetValue<TValue>(
            TValue value,
            [CallerMemberName] string propertyName = "")
        {
            // object.Equals compares boxed values by content, so setting the same bool or enum
            // again raises no event. A key not yet stored is always written and announced.
            if (m_Store.TryGetValue(propertyName, out var currentValue) &&
                object.Equals(currentValue, value))
            {
                return;
            }

            m_Store[propertyName] = value;

            NotifyPropertyChanged(propertyName);
        }

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Save stamps s_CurrentConfigVersion; the two thresholds choose which migration steps an
        /// older file goes through.
        /// </summary>
        public static uint s_CurrentConfigVersion = 3;
        public static uint s_ConfigVersion_ForceDefaultDX11 = 2;
        public static uint s_ConfigVersion_SaveRenderingOverride = 3;

        /// <summary>
        /// After construction only SetValue writes here, and JSON population also goes through the
        /// property setters.
        /// </summary>
        private readonly Dictionary<string, object> m_Store;
    }
}
