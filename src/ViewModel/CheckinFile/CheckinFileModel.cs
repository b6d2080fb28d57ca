/*
 * Holds the description text that the check-in dialog edits and sends with a check-in.
 */
namespace NorreNex.ViewModel.CheckinFile
{
    class CheckinFileModel
    {
        /// <summary>
        /// 文档描述
        /// </summary>
        public string DocDesc
        {
            get;
            set;
        }
    }
}
