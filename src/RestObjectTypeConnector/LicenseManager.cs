/*
 * Loads a raw license string, optionally decodes it, and deserializes it into a license of type T.
 * It then checks the license against the server's serial number, the current vault's GUID and the
 * license's own format and condition rules. Load stores the raw text and calls Evaluate. Evaluate
 * builds the license once and caches the result behind the _isConstructed and _isEvaluated flags,
 * collecting messages into _errors and _infos. LicenseStatus and ToString then report what the
 * last evaluation left behind.
 */
using MFiles.VAF.Configuration;
using MFilesAPI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Fenleno.RestObjectTypeConnector
{
    public class LicenseManagerBase<T> where T : LicenseContentBase, IApplicationLicenseContent
    {
        private DateTime ApplicationBuildDate { get; set; }
        private LicenseStatus ServerLicense { get; set; }
        private ILicenseDecoder Decoder { get; set; }
        private readonly object lockObj = new object();
        public T License { get; private set; }
        private List<string> _errors;
        private List<string> _infos;
        private bool _isConstructed;
        private bool _isEvaluated;
        private bool _formatError;
        public string RawLicense = string.Empty;

        /// <summary>
        /// Without a decoder, the raw license text is deserialized as JSON directly.
        /// </summary>
        public LicenseManagerBase(LicenseStatus serverLicense, DateTime applicationBuildDate)
        {
            ServerLicense = serverLicense;
            ApplicationBuildDate = applicationBuildDate;
            _isEvaluated = _isConstructed = false;
            Decoder = null;
        }
        public LicenseManagerBase(ILicenseDecoder decoder, LicenseStatus serverLicense, DateTime applicationBuildDate)
        {
            _isEvaluated = _isConstructed = false;
            Decoder = decoder;
            ServerLicense = serverLicense;
            ApplicationBuildDate = applicationBuildDate;
        }

        private bool HasContent => License != null;

        /// <summary>
        /// Clears both flags so the next Evaluate rebuilds the license from the new raw text
        /// instead of returning a cached result.
        /// </summary>
        public void Load(string license, Vault vault, Guid appGuid)
        {
            _isConstructed = false;
            _isEvaluated = false;
            RawLicense = license;
            Evaluate(vault, appGuid);
        }

        /// <summary>
        /// With throwOnError false a parse failure yields null; TryDecodeLicense passes true so the
        /// exception reaches its own handler.
        /// </summary>
        private T Deserialize(string json, bool throwOnError)
        {
            T lic;
            try
            {
                lic = JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception ex)
            {
                if (throwOnError)
                {
                    throw;
                }

                lic = null;
            }

            return lic;
        }

        /// <summary>
        /// Holds lockObj for the whole evaluation so concurrent callers see one consistent set of
        /// flags, errors and license.
        /// </summary>
        public void Evaluate(Vault vault, Guid appGuid)
        {
            lock (lockObj)
            {
                if (_isEvaluated)
                {
                    return;
                }

                // Once constructed, later calls skip decoding and the serial and vault checks and
                // only rerun the license conditions below, which append to the existing message
                // lists.
                if (!_isConstructed)
                {
                    _errors = new List<string>();
                    _infos = new List<string>();
                    _formatError = false;
                    License = null;

                    // Returns without setting _isEvaluated, so a missing license is rechecked on
                    // every call.
                    if (string.IsNullOrEmpty(RawLicense))
                    {
                        _errors.Add("License is required but not installed.");
                        return;
                    }

                    TryDecodeLicense(appGuid);

                    // A license with neither a serial number nor any vault entry gets an error but
                    // evaluation continues.
                    if (string.IsNullOrWhiteSpace(License?.MFilesSerialNumber) &&
                        License?.Vaults?.Any() != true)
                    {
                        _errors?.Add("License requires an M-Files serial number or M-Files Vault Guid to be set.");
                    }

                    // A serial mismatch returns at once, skipping the vault check and the
                    // license's own conditions; a null ServerLicense never matches a set serial
                    // number.
                    if (!string.IsNullOrWhiteSpace(License?.MFilesSerialNumber) &&
                        String.Equals(License?.MFilesSerialNumber, ServerLicense?.SerialNumber) != true)
                    {
                        _errors?.Add("License requires a different M-Files serial number.");
                        return;
                    }

                    if (Guid.TryParse(vault.GetGUID(), out Guid vaultGuid))
                    {
                        // Entries that are not valid GUIDs are dropped, so a Vaults list like
                        // ["abc"] imposes no vault restriction at all.
                        var requiredVaults = License?.Vaults?
                            .Where(v => Guid.TryParse(v, out Guid _))
                            .Select(Guid.Parse)
                            .ToList();
                        if (requiredVaults == null)
                        {
                            requiredVaults = new List<Guid>();
                        }

                        if (requiredVaults.Any() &&
                            requiredVaults.All(g => g != vaultGuid))
                        {
                            _errors?.Add("The license is not valid for this vault.");
                        }
                    }

                    // A decode or format failure stops evaluation before the license conditions
                    // run.
                    if (_formatError)
                    {
                        _errors?.Add("License is incorrect. The file is either not a license or it is corrupt or falsified.");
                        return;
                    }
                }

                License?.IsConditionsOK(vault, ServerLicense, ApplicationBuildDate, ref _errors, ref _infos);

                // The result is cached only when both a vault and a server license were available;
                // otherwise the next call evaluates again.
                _isEvaluated = vault != null && ServerLicense != null;
            }
        }

        /// <summary>
        /// Any decode or deserialization exception is recorded as an info message and marks a
        /// format error; _isConstructed becomes true only when a non-null license was produced.
        /// </summary>
        private void TryDecodeLicense(Guid appGuid)
        {
            try
            {
                string decodedContent = this.RawLicense;
                if (this.Decoder != null)
                {
                    decodedContent = this.Decoder.Decode(RawLicense);
                }

                License = Deserialize(decodedContent, true);

                if (License != null)
                {
                    _formatError = !License.IsFormatCorrect(appGuid, ref _errors, ref _infos);
                    _isConstructed = true;
                    License.IsEmpty = false;
                }
            }
            catch (Exception ex)
            {
                _infos?.Add(ex.Message);
                _formatError = true;
            }
        }

        /// <summary>
        /// Checks are ordered: a format error wins over everything, then a missing raw license,
        /// then the license's own status, and Unknown only when raw text exists but no license was
        /// built.
        /// </summary>
        public MFApplicationLicenseStatus LicenseStatus
        {
            get
            {
                if (_formatError)
                {
                    return MFApplicationLicenseStatus.MFApplicationLicenseStatusFormatError;
                }

                if (string.IsNullOrEmpty(this.RawLicense))
                {
                    return MFApplicationLicenseStatus.MFApplicationLicenseStatusNotInstalled;
                }

                if (this.License != null)
                {
                    return this.License.LicenseStatus;
                }

                return MFApplicationLicenseStatus.MFApplicationLicenseStatusUnknown;
            }
        }

        /// <summary>
        /// Produces errors, then infos, each block followed by a blank line, and finally the
        /// license itself when it was built without a format error.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            if (_errors != null && _errors.Any())
            {
                _errors.ForEach(e => sb.AppendLine(e));
                sb.AppendLine();
            }

            if (_infos != null && _infos.Any())
            {
                _infos.ForEach(i => sb.AppendLine(i));
                sb.AppendLine();
            }

            if (!_formatError && this.HasContent)
            {
                sb.Append(License);
            }

            return sb.ToString();
        }
    }
}
