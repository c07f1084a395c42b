/*
 * Holds a Title string and a Detail string, with no further behavior.
 */
namespace BelnoLin.ViewModels
{
    class InspectionsListViewModel
    {
        public string Title { get; set; }
        public string Detail { get; set; }
    }
}
