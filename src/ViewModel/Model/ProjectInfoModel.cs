namespace NorreNex.ViewModel.Model
{
    /// <summary>
    /// 工程项目信息
    /// </summary>
    public class ProjectInfoModel
    {
        /// <summary>
        /// 顺序
        /// </summary>
        public int Ordinal { get; set; }

        /// <summary>
        /// 项目主键
        /// </summary>
        public string ProjectId { get; set; }

        /// <summary>
        /// 上级节点ID
        /// </summary>
        public string UpprojectId { get; set; }

        /// <summary>
        /// 项目类型
        /// </summary>
        public string ProjectType { get; set; }

        /// <summary>
        /// 项目名称
        /// </summary>
        public string ProjectName { get; set; }

        /// <summary>
        /// 项目编码
        /// </summary>
        public string ProjectCode { get; set; }

        /// <summary>
        /// 项目描述
        /// </summary>
        public string ProjectDesc { get; set; }

        /// <summary>
        /// 设计阶段
        /// </summary>
        public string DesignPhaseName { get; set; }

        /// <summary>
        /// 设计依据
        /// </summary>
        public string DesignBasisName { get; set; }

        /// <summary>
        /// 成品文件审批流程
        /// </summary>
        public string FinishedVersionRule { get; set; }

        /// <summary>
        /// 成品文件审批流程名称
        /// </summary>
        public string FinishedVersionRuleName { get; set; }

        /// <summary>
        /// 施工单位
        /// </summary>
        public string ConstructionUnit { get; set; }

        /// <summary>
        /// 设计单位
        /// </summary>
        public string DesignUnit { get; set; }

        /// <summary>
        /// 录入日期
        /// </summary>
        public string CreateTime { get; set; }

        /// <summary>
        /// 录入人
        /// </summary>
        public string CreateUserId { get; set; }

        /// <summary>
        /// 总负责人
        /// </summary>
        public string DesignunitLeader { get; set; }

        /// <summary>
        /// 专业总工
        /// </summary>
        public string DesignTechnicaldirector { get; set; }

        /// <summary>
        /// 项目经度
        /// </summary>
        public double? ProjectLongitude { get; set; }

        /// <summary>
        /// 项目纬度
        /// </summary>
        public double? ProjectLatitude { get; set; }

        /// <summary>
        /// 原始设计项目
        /// </summary>
        public string OriginalProjectId { get; set; }

        /// <summary>
        /// 效果图
        /// </summary>
        public string RenderingsFileid { get; set; }

        /// <summary>
        /// 排序号
        /// </summary>
        public int? OrderId { get; set; }
    }
}
