/*
 * Fixed description of one selectable mode: two image paths and a resource key, Name. DisplayName
 * translates that key on each read, so it follows the current language.
 */
using System.Text;
namespace EarPhone
{
    public class StateMode
    {
        /// <summary>
        /// Note the parameter order: the unselected path comes first.
        /// </summary>
        public StateMode(string unSelectedImagePath, string selectedImagePath, string name)
        {
            SelectedImagePath = selectedImagePath;
            UnSelectedImagePath = unSelectedImagePath;
            Name = name;

        }
        public string SelectedImagePath
        {
            get;
            private set;
        }
        public string UnSelectedImagePath
        {
            get;
            private set;
        }
        public string Name
        {
            get;
            private set;
        }
        public string DisplayName
        {
            get { return AppResources.GetString(Name); }
        }

    }
}
