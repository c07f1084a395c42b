/*
 * Carries only two strings, Title and Detail, and has no logic.
 */
namespace BelnoLin.ViewModels
{
    class UsersListViewModel
    {
        public string Title { get; set; }
        public string Detail { get; set; }
    }
}
