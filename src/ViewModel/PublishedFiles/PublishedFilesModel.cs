/*
 * Empty model class: its constructor does nothing and it holds no state.
 */
using NorreNex.ViewModel.Model;

namespace NorreNex.ViewModel.PublishedFiles
{
    internal class PublishedFilesModel
    {
        public PublishedFilesModel()
        {

        }
    }
}
