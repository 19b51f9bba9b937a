/*
 * Supplies database connection settings keyed by DatabaseInformationParameter. It draws the DSN
 * and server name from the product's machine-wide registry key and the remaining values from
 * built-in literals. Each non-offline value is read or defaulted on its first get, cached in a
 * private field, and can be overridden through the setter. The offline variants are fixed and
 * read-only. NeedsDatabaseStart reads two registry flags fresh on every call and does not touch
 * the cached values.
 */
using System;
using NLog;
using Microsoft.Win32;
using Tallatix.BusinessComponents.Core.Objects;

namespace Tallatix.BusinessComponents.Environment.Objects.Pro {
    public class DatabaseInformationPro : IDatabaseInformation {
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Cache fields where null means not yet resolved, so assigning null through the indexer
        /// makes the next get fall back to the registry or literal default again.
        /// </summary>
        private string _dsn;
        private string _serverName;
        private string _globalConnectionName;
        private string _companyConnectionName;
        private string _databaseName;

        public DatabaseInformationPro() {
        }

        public string this[DatabaseInformationParameter parameter] {
            get {
                string val = null;

                switch (parameter) {
                    case DatabaseInformationParameter.Dsn:
                    if(_dsn == null) {
                        // Registry.GetValue returns the third argument when the value name is
                        // absent under an existing key; the cast throws if the stored value is not
                        // a string.
                        _dsn = (string)Registry.GetValue(RegistryPath.HKLMPro, "DSN", "LXSYDSN");
                    }
                    val = _dsn;
                    break;
                    // Returns the same literal that the Dsn case falls back to, but ignores both
                    // the registry and any value set, so it stays constant.
                    case DatabaseInformationParameter.OfflineDsn:
                    val = "LXSYDSN";
                    break;
                    case DatabaseInformationParameter.ServerName:
                    if(_serverName == null) {
                        _serverName = (string)Registry.GetValue(RegistryPath.HKLMPro, "EngineName", "LXDBSRV");
                    }
                    val = _serverName;
                    break;
                    case DatabaseInformationParameter.OfflineServerName:
                    val = "LXDBSRV";
                    break;
                    case DatabaseInformationParameter.DatabaseName:
                    if (_databaseName == null) {
                        _databaseName = "LXOffice";
                    }
                      val = _databaseName;
                    break;
                    case DatabaseInformationParameter.OfflineDatabaseName:
                    val = "LXOffice";
                    break;
                    case DatabaseInformationParameter.GlobalConnectionName:
                       if(_globalConnectionName == null) {
                         _globalConnectionName = "Global";
                       }
                    val = _globalConnectionName;
                    break;
                    case DatabaseInformationParameter.CompanyConnectionName:
                       if(_companyConnectionName == null) {
                        _companyConnectionName = "Company";
                       }
                    val = _companyConnectionName;
                    break;
                    default:
                    throw new ArgumentOutOfRangeException();
                }
                // Every successful get is traced with the parameter and resolved value; unknown
                // parameters throw before reaching this point.
                _log.Trace("Get Parameter: {0}; Value: {1}", parameter, val);
                return val;
            }
            set {
                _log.Trace("Set Parameter: {0}; Value: {1}", parameter, value);

                switch (parameter) {
                    case DatabaseInformationParameter.Dsn:
                    _dsn = value;
                    break;
                    // Offline values are constants in the getter, so assigning any of them throws
                    // NotSupportedException.
                    case DatabaseInformationParameter.OfflineDsn:
                    throw new NotSupportedException();
                        case DatabaseInformationParameter.ServerName:
                        _serverName = value;
                    break;
                    case DatabaseInformationParameter.OfflineServerName:
                    throw new NotSupportedException();
                        case DatabaseInformationParameter.DatabaseName:
                    _databaseName = value;
                    break;
                    case DatabaseInformationParameter.OfflineDatabaseName:
                    throw new NotSupportedException();
                    case DatabaseInformationParameter.GlobalConnectionName:
                       _globalConnectionName = value;
                    break;
                    case DatabaseInformationParameter.CompanyConnectionName:
                       _companyConnectionName = value;
                    break;
                    default:
                    throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Both registry flags must read TRUE, compared case-insensitively, for this to return
        /// true, and a missing value name defaults to TRUE, so a key lacking both values yields
        /// true. Example: ServerLokal="true" and EngineLokal="False" become "TRUE" and "FALSE", so
        /// the second check returns false.
        /// </summary>
        public bool NeedsDatabaseStart {
            get {
                var serverLocal = (string)Registry.GetValue(RegistryPath.HKLMPro, "ServerLokal", "TRUE");
                var engineLocal = (string)Registry.GetValue(RegistryPath.HKLMPro, "EngineLokal", "TRUE");
                serverLocal = serverLocal.ToUpper();
                engineLocal = engineLocal.ToUpper();


                if (serverLocal.CompareTo("TRUE") != 0)
                    return false;

                if (engineLocal.CompareTo("TRUE") != 0)
                    return false;

                return true;
            }
        }
    }
}
