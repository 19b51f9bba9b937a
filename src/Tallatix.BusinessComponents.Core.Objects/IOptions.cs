namespace Tallatix.BusinessComponents.Core.Objects
{
    /// <summary>
    /// The options of a product line.
    /// </summary>
    public interface IOptions
    {
        int this[OptionParameter parameter] { get; set; }
    }
}
