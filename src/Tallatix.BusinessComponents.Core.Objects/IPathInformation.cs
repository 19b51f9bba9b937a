namespace Tallatix.BusinessComponents.Core.Objects
{
    /// <summary>
    /// The folders of a product line.
    /// </summary>
    public interface IPathInformation
    {
        string this[PathParameter parameter] { get; set; }
    }
}
