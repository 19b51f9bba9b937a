/*
 * Holds the full registry key names, hive included, that Registry.GetValue needs; the private
 * constructor keeps the class from being instantiated.
 */
namespace Tallatix.BusinessComponents.Environment.Objects.Pro
{
    public sealed class RegistryPath
    {
        public const string HKLMPro = @"HKEY_LOCAL_MACHINE\Software\Tallatix\Tallatix Professional";
        public const string HKLMProDirs = @"HKEY_LOCAL_MACHINE\Software\Tallatix\Tallatix Professional\Verzeichnisse";

        #region Constructors

        private RegistryPath()
        {
        }
        #endregion Constructors
    }
}
