/*
 * Workspace data with two dictionary-backed fields. DictionaryModel holds a name, value and
 * description. It derives from NotificationObject, but its properties raise no notifications.
 * WorkspaceModel's constructor creates empty DictionaryModel instances, so reading their
 * sub-properties gives null instead of failing on a null parent.
 */
using NorreNex.ViewModel.Common;

namespace NorreNex.ViewModel.Model
{
    public class DictionaryModel : NotificationObject
    {
        public string DictionarydataName { get; set; }
        public string DictionarydataValue { get; set; }
        public string Description { get; set; }
    }
    public class WorkspaceModel
    {
        //工作空间类型
        public DictionaryModel WorkspaceType { get; set; }
        public string CreateTime { get; set; }
        public string CreateUserId { get; set; }
        public string WorkspaceName { get; set; }
        public string WorkspaceCode { get; set; }
        public string WorkspaceId { get; set; }

        public DictionaryModel Softwareversion { get; set; }
        public int? OrderId { get; set; }
        /// <summary>
        /// Not nullable, unlike OrderId, so it is zero when unset.
        /// </summary>
        public int Ordinal { get; set; }
        public WorkspaceModel()
        {
            WorkspaceType=new DictionaryModel();
            Softwareversion=new DictionaryModel();
        }


    }
}
