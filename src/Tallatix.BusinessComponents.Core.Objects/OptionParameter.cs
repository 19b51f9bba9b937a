namespace Tallatix.BusinessComponents.Core.Objects
{
    /// <summary>
    /// The options of <see cref="IOptions"/>.
    /// </summary>
    public enum OptionParameter
    {
        OpenServices,
    }
}
