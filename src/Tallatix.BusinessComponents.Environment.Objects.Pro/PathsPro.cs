/*
 * Resolves installation directories from the product's registry directories key, reading each one
 * on first request and caching it in a field. Missing value names fall back to an empty string
 * rather than null. Only the two database paths can be overridden; the other parameters are
 * read-only or left unset.
 */
using System;
using Microsoft.Win32;
using Tallatix.BusinessComponents.Core.Objects;

namespace Tallatix.BusinessComponents.Environment.Objects.Pro {
    public class PathsPro : IPathInformation {
        /// <summary>
        /// Null marks a path as not yet read; setting DatabasePath or DatabaseServerPath to null
        /// makes the next get read the registry again.
        /// </summary>
        private string _databasePath;
        private string _databaseServerPath;
        private string _helpPath;
        private string _htmlPath;
        private string _formsPath;

        public PathsPro() {
        }

        public string this[PathParameter parameter] {
            get {
                string val = null;

                switch(parameter) {
                    case PathParameter.DatabasePath:
                       if (_databasePath == null) {
                         _databasePath = (string)Registry.GetValue(RegistryPath.HKLMProDirs, "Datenbank", "");
                       }
                       val = _databasePath;
                    break;
                    case PathParameter.DatabaseServerPath:
                       if (_databaseServerPath == null) {
                         _databaseServerPath = (string)Registry.GetValue(RegistryPath.HKLMProDirs, "DatenbankServerPfad", "");
                       }
                       val = _databaseServerPath;
                    break;
                    // ExecutablePath, UserPath and TempPath are recognised but not resolved here,
                    // so their get returns null without touching the registry or throwing.
                    case PathParameter.ExecutablePath:
                    break;
                    case PathParameter.HelpPath:
                       if (_helpPath == null) {
                         _helpPath = (string)Registry.GetValue(RegistryPath.HKLMProDirs, "Hilfe", "");
                       }
                       val = _helpPath;
                    break;
                    case PathParameter.HtmlPath:
                     if (_htmlPath == null) {
                        _htmlPath = (string)Registry.GetValue(RegistryPath.HKLMProDirs, "HTML", "");
                      }
                      val = _htmlPath;
                    break;
                    case PathParameter.UserPath:
                    break;
                    case PathParameter.TempPath:
                    break;
                    case PathParameter.FormsPath:
                       if (_formsPath == null) {
                          _formsPath = (string)Registry.GetValue(RegistryPath.HKLMProDirs, "Formulare", "");
                       }
                       val = _formsPath;
                    break;
                    default:
                    throw new ArgumentOutOfRangeException();
                }
                // Cached entries are never refreshed, so registry changes made after the first
                // read are not seen by this instance.
                return val;
            }
            set {
                switch(parameter) {
                    case PathParameter.DatabasePath:
                      _databasePath = value;
                    break;
                    case PathParameter.DatabaseServerPath:
                      _databaseServerPath = value;
                    break;
                    // Help, HTML, forms and the unresolved paths are readable but cannot be
                    // assigned; they throw ArgumentOutOfRangeException just like unknown
                    // parameters.
                    default:
                    throw new ArgumentOutOfRangeException();
                }
            }
        }
    }
}
