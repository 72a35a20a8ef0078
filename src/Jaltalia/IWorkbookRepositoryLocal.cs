/*
 * Local lookup of a workbook's display name from its workbook id.
 */
namespace Jaltalia
{
    public interface IWorkbookRepositoryLocal
    {
        string GetWorkbookName(string workbookId);
    }
}
