/*
 * Holds the app's localized strings, loaded from two-column key,value CSV files in the locales
 * folder. English is loaded once as a fallback, and the current culture is reloaded by
 * UpdateCulture. GetValue looks in the current culture first, then in English, and otherwise
 * returns the key in brackets. It also tracks every ValueBase registered by the markup extension,
 * keyed by its target property, so that a culture reload pushes new text to each target. Entries
 * whose targets were garbage-collected are purged periodically.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using Microsoft.VisualBasic.FileIO;
using Shared.DataModel.Settings;
using Shared.Helpers;
using Shared.Localization.Value;

namespace Shared.Localization
{
    public static class LocalizationManager
    {
        /// <summary>
        /// The check in AddLocalizedValue is s_PurgeCounter++ &gt; 100. Starting from 0, the
        /// counter is compared at 0 through 101, so the purge runs on every 102nd registration.
        /// </summary>
        private const int PurgeLimit = 100;
        /// <summary>
        /// English strings from en.csv, loaded once and used for keys the current culture lacks.
        /// </summary>
        private static readonly Dictionary<string, string> s_FallbackValues;
        /// <summary>
        /// Strings for the current culture, cleared and refilled on each UpdateCulture.
        /// </summary>
        private static readonly Dictionary<string, string> s_Values;
        /// <summary>
        /// Uses the comparer below, so two values for the same target property count as duplicates.
        /// HashSet.Add keeps the entry already present and ignores the new one.
        /// </summary>
        private static readonly HashSet<ValueBase> s_References;
        private static int s_PurgeCounter;
        private const string LOCALES_FOLDER = "locales";

        static LocalizationManager()
        {
            s_FallbackValues = new Dictionary<string, string>();
            s_Values = new Dictionary<string, string>();

            FillData(s_FallbackValues, Path.Combine(LOCALES_FOLDER, "en.csv"));

            s_PurgeCounter = 0;
            s_References = new HashSet<ValueBase>(new LocalizedValueComparer());
        }

        public static void UpdateCulture(Preferences preferences)
        {
            var currentCulture = CultureInfo.CurrentCulture;
            // A culture named "fr-FR" maps to locales/fr-FR.csv.
            var path = Path.Combine(LOCALES_FOLDER, $"{currentCulture.Name}.csv");

            // When no file exists for the specific culture, it falls back to the parent culture
            // (fr-FR to fr) and saves that culture to the preferences. If the parent file is
            // missing as well, FillData logs it and s_Values stays empty, so lookups use English.
            if (!File.Exists(path))
            {
                currentCulture = currentCulture.Parent;
                preferences.SelectedCulture = currentCulture;
                preferences.Save();
                path = Path.Combine(LOCALES_FOLDER, $"{currentCulture.Name}.csv");
            }

            FillData(s_Values, path);
            // Re-push text to every registered target, so that already-shown UI switches language.
            UpdateValues();
        }

        public static string GetValue(string key)
        {
            if (s_Values.ContainsKey(key))
            {
                return s_Values[key];
            }

            if (s_FallbackValues.ContainsKey(key))
            {
                return s_FallbackValues[key];
            }

            // A key found in neither table comes back as, for example, "[Title]".
            return $"[{key}]";
        }

        private static void FillData(Dictionary<string, string> dictionary, string path)
        {
            // The dictionary is cleared first, so a missing or rejected file leaves it empty
            // rather than holding the previous culture's strings.
            dictionary.Clear();

            if (!File.Exists(path))
            {
                LogHelper.Write(eLogLevel.Error, "The requested localization file ({0}), doesn't exist.", path);
                return;
            }

            try
            {
                using (var parser = new TextFieldParser(path))
                {
                    parser.TrimWhiteSpace = false;
                    parser.SetDelimiters(",");
                    // Quoted fields let a value contain commas. Whitespace is kept as written.
                    parser.HasFieldsEnclosedInQuotes = true;

                    while (!parser.EndOfData)
                    {
                        try
                        {
                            var fields = parser.ReadFields();

                            // A single row without exactly two fields discards the whole file: the
                            // dictionary is cleared and loading stops.
                            if (fields.Length != 2)
                            {
                                LogHelper.Write(eLogLevel.Error, "The requested localization file ({0}), doesn't have the proper format.", path);
                                dictionary.Clear();
                                return;
                            }

                            // A duplicate key makes Add throw an ArgumentException. The outer
                            // catch then ends loading, keeping only the rows read before it.
                            dictionary.Add(fields[0], fields[1]);
                        }
                        catch (MalformedLineException e)
                        {
                            // A malformed line is reported to the log and in a message box, and
                            // the loop goes on to the next line.
                            LogHelper.Write(eLogLevel.Error, "Malformed language file: {0}", e.Message);
                            MessageBox.Show($"A malformed line prevents the localization file from loading correctly. See line {e.LineNumber} of {Path.GetFullPath(path)}.",
                                "Parsing error",
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other failure is reported the same way. The dictionary keeps whatever rows
                // were added before the failure.
                var fullPath = Path.GetFullPath(path);
                LogHelper.Write(eLogLevel.Error, "Unable to parse the localization file ({0}): {1}", fullPath, ex.Message);
                MessageBox.Show($"Unable to parse the following localization file: {fullPath}",
                    "Parsing error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private static void UpdateValues()
        {
            // Locks the same set that AddLocalizedValue and Purge modify, so that registration
            // cannot change it during this enumeration.
            lock (s_References)
            {
                foreach (ValueBase value in s_References)
                {
                    value.UpdateValue();
                }
            }
        }

        public static void AddLocalizedValue(ValueBase value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            lock (s_References)
            {
                // The counter is incremented on every call, whether or not the value turns out to
                // be a duplicate.
                if (s_PurgeCounter++ > PurgeLimit)
                {
                    Purge();
                }

                s_References.Add(value);
            }
        }

        private static void Purge()
        {
            // The Monitor lock is re-entrant, so taking it again while AddLocalizedValue already
            // holds it is allowed.
            lock (s_References)
            {
                // Drops values whose target object has been collected. PropertyTargetBase holds
                // its object only weakly.
                s_References.RemoveWhere(item => !item.Property.IsAlive);
                s_PurgeCounter = 0;
            }
        }

        /// <summary>
        /// Two values are equal when their targets are equal, meaning the same object and the same
        /// property, so the set keeps one value per target property.
        /// </summary>
        private sealed class LocalizedValueComparer : IEqualityComparer<ValueBase>
        {
            #region IEqualityComparer<ValueBase> Members

            bool IEqualityComparer<ValueBase>.Equals(ValueBase x, ValueBase y)
            {
                return x.Property.Equals(y.Property);
            }

            int IEqualityComparer<ValueBase>.GetHashCode(ValueBase obj)
            {
                return obj.Property.GetHashCode();
            }

            #endregion
        }
    }
}
