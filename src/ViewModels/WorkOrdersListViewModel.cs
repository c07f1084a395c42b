/*
 * Holds an integer Id plus a Title string and a Detail string, with no behavior.
 */
namespace BelnoLin.ViewModels
{
    class WorkOrdersListViewModel
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Detail { get; set; }
    }
}
