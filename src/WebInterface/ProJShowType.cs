/*
 * Values start at 1, so default(ProJShowType), which is 0, matches none of the three named modes.
 */
namespace NorreNex.WebInterface
{
    /// <summary>
    /// 项目管理界面显示方式
    /// 项目加载完毕查询到当前登录用户默认的项目，需要以下操作：
    /// OnlyShowSelProject：只显示当前项目
    /// OnlyExpandedSelProject：展开当前项目并选择当前项目，加载此项目的文件夹树
    /// ShowAllProject：显示所有项目列表
    /// </summary>
    public enum ProJShowType
    {
        OnlyShowSelProject = 1,

        OnlyExpandedSelProject = 2,

        ShowAllProject = 3,
    }
}
