/*
 * Plain data classes for variables. VariateModel describes a variable with its code, type and
 * value. VariateValueModel pairs a variable with a workspace and its value in that workspace.
 * VariateTypeModel maps a type code to its value text.
 */
namespace NorreNex.ViewModel.Model
{
    public class VariateModel
    {
        public string VariateId { get; set; }
        public string VariateType { get; set; }
        public string VariateCode { get; set; }
        public string VariateName { get; set; }
        public string VariateValue { get; set; }
        public string VariateDesc { get; set; }
    }


    public class VariateValueModel
    {
        public string VariateDesc { get; set; }
        public string VariateId { get; set; }
        public string WorkspaceVariatevalue { get; set; }
        public string VariateCode { get; set; }
        public string VariateName { get; set; }
        public string WorkspaceId { get; set; }
        /// <summary>
        /// Nullable, so it stays null when no operation type was supplied.
        /// </summary>
        public int? OperateType { get; set; }
        /// <summary>
        /// Not nullable, so it defaults to zero when unset.
        /// </summary>
        public int Ordinal { get; set; }
    }


    public class VariateTypeModel
    {
        /// <summary>
        /// 类型code
        /// </summary>

        public string VariateType { get; set; }
        /// <summary>
        /// 类型值
        /// </summary>

        public string VariateTypeValue { get; set; }


    }
}
