/*
 * Pairs an integer Id with a Title string and a Detail string, and nothing else.
 */
namespace BelnoLin.ViewModels
{
    class VehiclesListViewModel
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Detail { get; set; }
    }
}
