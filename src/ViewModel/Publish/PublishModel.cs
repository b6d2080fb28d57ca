/*
 * Plain data holder for the publish form: the description text, the chosen purpose entry and the
 * notice number.
 */
using NorreNex.ViewModel.Model;
using System.Windows;
using NorreNex.WebInterface;
using NorreNex.ViewModel.Common;

namespace NorreNex.ViewModel.Publish
{
    internal class PublishModel
    {
        public string Describe { get; set; }
        public DictionaryModel PublishPurpose { get; set; }
        public string NoticeNum { get; set; }
    }
}
