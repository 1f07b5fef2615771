// Stand-in for the maker's framework class Lanlavik.Windows.Rights.ChangePasswordParams: whose password the change
// password form changes, and whether its login may be changed there too.
using Lanlavik.Progiciel.Data.Domain;

namespace Lanlavik.Windows.Rights
{
    public class ChangePasswordParams
    {
        public User CurrentUser { get; set; }

        public bool IsUserLoginEditable { get; set; }
    }
}
