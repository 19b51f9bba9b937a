namespace Tallatix.BusinessComponents.Core.Objects
{
    /// <summary>
    /// The folders of <see cref="IPathInformation"/>.
    /// </summary>
    public enum PathParameter
    {
        DatabasePath,
        /// <summary>
        /// ServerInstallPath below has this same value, so a switch cannot list both as cases.
        /// </summary>
        DatabaseServerPath,
        ExecutablePath,
        HelpPath,
        HtmlPath,
        UserPath,
        TempPath,
        FormsPath,

        // The folder of the database server's installation, which holds LxOffice.db and lxoffice.dd.
        ServerInstallPath = DatabaseServerPath,
    }
}
