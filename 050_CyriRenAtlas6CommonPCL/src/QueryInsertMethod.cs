/*
 * Choices for inserting a query: as a formula, renamed, overwriting, or using the existing one.
 */
namespace CyriRen.Atlas6.Common.PCL
{
    public enum QueryInsertMethod
    {
        Formula, Rename, Overwrite, UseExisting
    }
}
