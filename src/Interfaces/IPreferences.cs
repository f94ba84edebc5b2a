/*
 * Declares the persisted preference properties that Preferences implements, each tagged with a
 * DefaultValue. Most tags match the seeds in the Preferences constructor. TestEnvUser and
 * TestEnvPwd are tagged with an empty string, but Preferences seeds no entry for them, so they
 * read as null until set. ConfigVersion, CacheBuster and OverrideRenderingBackend exist only on
 * the class.
 */
using System.ComponentModel;
using System.Globalization;
using Shared.DataModel.Settings;

namespace Shared.Interfaces
{
    public interface IPreferences
    {
        [DefaultValue((string)null)]
        CultureInfo SelectedCulture { get; set; }

        [DefaultValue(false)]
        bool WasOnboarded { get; set; }

        [DefaultValue(eRenderingBackend.DX11)]
        eRenderingBackend DefaultRenderingBackend { get; set; }

        [DefaultValue(eEdition.Definitive)]
        eEdition DefaultEdition { get; set; }

        [DefaultValue(true)]
        bool SendStats { get; set; }

        [DefaultValue(true)]
        bool CheckForOutdatedDrivers { get; set; }

        [DefaultValue(true)]
        bool DisplayFilesValidationMsg { get; set; }

        [DefaultValue(true)]
        bool DisplayIncompatibleSoftwaresMsg { get; set; }

        [DefaultValue(true)]
        bool DisplayModsDetectedMsg { get; set; }

        [DefaultValue(false)]
        bool UseTestEnv { get; set; }

        [DefaultValue("")]
        string TestEnvUser { get; set; }

        [DefaultValue("")]
        string TestEnvPwd { get; set; }

        [DefaultValue(false)]
        bool DefaultToOffline { get; set; }

        [DefaultValue(false)]
        bool DxDiagState { get; set; }

        [DefaultValue(false)]
        bool ModsWarningShown { get; set; }

        [DefaultValue(false)]
        bool DataWarningShown { get; set; }
    }
}
