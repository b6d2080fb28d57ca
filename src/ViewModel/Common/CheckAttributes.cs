using System;

namespace NorreNex.ViewModel.Common
{
    /// <summary>
    /// 不能为空的属性,BaseViewModel.IsValid 检查
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NotEmptyCheckAttribute : Attribute
    {
    }

    /// <summary>
    /// 必须选中文档的属性,BaseViewModel.IsValid 检查
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NeedSelectDocCheckAttribute : Attribute
    {
    }
}
