/*
 * Maps upper-case tag definition names on drawing frames to the Chinese captions shown for them.
 * DlgModifyProperty upper-cases a tag's name before the lookup and uses the raw name when no key
 * matches.
 */
using System.Collections.Generic;

namespace NorreNex.Models
{
    /// <summary>
    /// 图框标签：大写的标签定义名 → 描述
    /// </summary>
    public static class TagName
    {
        public static readonly IDictionary<string, string> KeyValue = new Dictionary<string, string>
        {
            { "NAME1", "名称1" },
            { "NAME2", "名称2" },
            { "REV", "版本序号" },
            { "SCALE", "比例" },
            { "UNITS", "单位" },
            { "PROJECT", "项目名称" },
            { "SHEET", "图纸当前页数" },
            { "SHEETS", "图纸总页数" },
            { "DATE", "日期" },
            { "NUMBER", "图号" },
            { "REVISION", "版本号" },
            { "STAGE", "阶段" },
        };
    }
}
