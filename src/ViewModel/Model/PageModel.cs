using System.Collections.ObjectModel;
using NorreNex.ViewModel.Common;


#region 分页
namespace NorreNex.ViewModel.Model
{
    /// <summary>
    /// 分页模型
    /// </summary>
    public class PageModel<T>
    {
        /// <summary>
        /// 总记录数
        /// </summary>
        public int TotalCount { get; set; }

        /// <summary>
        /// 每页记录数
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// 总的页数
        /// </summary>
        public int TotalPage { get; set; }

        /// <summary>
        /// 分页查询出的数据结果列表
        /// </summary>
        public ObservableCollection<T> List { get; set; }

        public PageModel()
        {
            // The result list starts empty, so a page with no rows binds as an empty grid rather
            // than null.
            List = new ObservableCollection<T>();
        }
    }
}
#endregion
