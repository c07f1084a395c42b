namespace BelnoLin.Models
{
    /// <summary>
    /// Company a work order belongs to.
    /// </summary>
    class Company
    {
    }
}
