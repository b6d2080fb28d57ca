/*
 * Assigns KKS-style codes to the model elements of one design file and writes them back into the
 * file. DoEncoding first asks the server whether the file's specialty needs coding. It then loads
 * two code tables and scans the file's elements, seeding the per-prefix counter _dicCodes from
 * codes the elements already carry. Each uncoded element gets a prefix built from project, unit,
 * building, volume, type and material codes, plus a six-digit sequence. Results are grouped by
 * model name, checked against the database as one batch, and saved only when that check passes.
 */
using ABDNativeCode;
using NorreNex.ViewModel.Model;
using NorreNex.WebInterface;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace NorreNex
{
    /// <summary>
    /// 模型编码工具类
    /// </summary>
    class ABDEncodingTool
    {
        /// <summary>
        /// Counts codes per prefix so each element sharing a prefix gets the next sequence number;
        /// reset on every DoEncoding call and started from the highest sequence already coded in
        /// the file.
        /// </summary>
        private static IDictionary<string, int> _dicCodes;
        
        /// <summary>
        /// 构造函数
        /// </summary>
        private ABDEncodingTool() { }
        /// <summary>
        /// 从对应名称中匹配出KKS编码
        /// </summary>
        /// <param name="name"></param>
        /// <param name="list"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        private static string FindKKSCode(string name, IList<IdenfyTypeCodeModel> list, int len)
        {
            // Returns the code of the first table entry whose comma-separated description list
            // contains name exactly; matching is case-sensitive and empty pieces are dropped, so
            // "Wall,,Slab" matches "Wall" or "Slab".
            foreach (IdenfyTypeCodeModel item in list)
            {
                if (!string.IsNullOrEmpty(item.IdentifycodeDesc))
                {
                    string[] arrs = item.IdentifycodeDesc.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
                    foreach (string val in arrs)
                    {
                        if (name == val)
                        {
                            return item.IdentifycodeCode;
                        }
                    }
                }
            }
            // With no match the result is len zeros, e.g. "0000" for len 4, so the generated code
            // keeps its fixed width.
            return "".PadLeft(len, '0');
        }

        /// <summary>
        /// 生成并保存模型编码
        /// </summary>
        /// <param name="docModel">当前文件模型</param>
        /// <param name="strFullName">当前文件路径</param>
        /// <param name="strJiZuCode">机组的选中Code</param>
        /// <param name="strJianZuWuCode">建筑物的选中Code</param>
        /// <param name="isActiveFile">是否是当前激活文件</param>
        /// <returns></returns>
        public static bool DoEncoding(DocModel docModel, string strFullName, string strJiZuCode, string strJianZuWuCode, bool isActiveFile)
        {
            //先判断当前模型文件是否需要编码 
            if (!EncodrulesController.GetInfoByFacilityBasicType(docModel.SpecialtyCode, docModel.ProjectId))
            {
                return false;
            }
            var list = new ObservableCollection<IdenfyTypeCodeModel>();
            // Type codes (matched against the catalog instance name, four characters) and material
            // codes (matched against the structural material, two characters) are loaded once per
            // call.
            ReferIdentifycodeController.GetIdentifyCodeList(ReferIdentifycodeController.SubsegmentCode.M1301, docModel.ProjectId, ref list, true);
            var listMt = new ObservableCollection<IdenfyTypeCodeModel>();
            ReferIdentifycodeController.GetIdentifyCodeList(ReferIdentifycodeController.SubsegmentCode.M1401, docModel.ProjectId, ref listMt, true);
            string key = "";
            _dicCodes = new Dictionary<string, int>();
            //获取对应的模型信息
            AEffModel[] efflists = ABDFunctions.ScanEffectModel(strFullName, isActiveFile);
            // 已编码元素的序号计入其前缀，新元素接着最大序号编号
            foreach (AEffModel item in efflists)
            {
                int seq;
                // Only codes longer than six characters whose last six characters parse as an
                // integer seed the counter: existing codes ending 000007 and 000012 under one
                // prefix leave it at 12, so the next new element there gets 000013.
                if (!string.IsNullOrEmpty(item.kksCode) && item.kksCode.Length > 6 && int.TryParse(item.kksCode.Substring(item.kksCode.Length - 6), out seq))
                {
                    key = item.kksCode.Substring(0, item.kksCode.Length - 6);
                    _dicCodes[key] = _dicCodes.ContainsKey(key) ? System.Math.Max(_dicCodes[key], seq) : seq;
                }
            }
            IList<ACodeModel> modelcodes = new List<ACodeModel>();
            IDictionary<string, IList<AIdToCode>> dics = new Dictionary<string, IList<AIdToCode>>();

            IList<string> codeLst = new List<string>();
            foreach (AEffModel item in efflists)
            {
                // Elements that already have a code are left as they are; they only affect
                // numbering through the seeding above.
                if (string.IsNullOrEmpty(item.kksCode))
                {
                    key = docModel.ProjectCode + strJiZuCode + strJianZuWuCode + docModel.ModelVolumeCode;
                    key += FindKKSCode(item.catalogInstanceName, list, 4);
                    key += FindKKSCode(item.structuralMaterial, listMt, 2);

                    // The first new element of a prefix gets 1 and later ones the incremented
                    // value; padding never truncates, so a count above 999999 yields seven digits.
                    if (_dicCodes.ContainsKey(key))
                    {
                        _dicCodes[key]++;
                    }
                    else
                    {
                        _dicCodes.Add(key, 1);
                    }
                    key += _dicCodes[key].ToString().PadLeft(6, '0');
                    if (!dics.ContainsKey(item.modelName))
                    {
                        dics.Add(item.modelName, new List<AIdToCode>());
                    }
                    //存入idstocode 字典
                    AIdToCode _ent = new AIdToCode();
                    _ent.id = item.id;
                    _ent.code = key;
                    dics[item.modelName].Add(_ent);
                    //收集生成的 code，用于数据库查重
                    codeLst.Add(key);
                }
            }
            foreach (var item in dics)
            {
                ACodeModel _each = new ACodeModel();
                _each.modelName = item.Key;
                _each.idToCode = item.Value.ToArray();
                modelcodes.Add(_each);
            }
            // With no new codes nothing is checked or written and the call reports success; a
            // false batch check discards every code generated for this file.
            if (codeLst.Count > 0)
            {
                //查询模型编码在数据库中是否已经存在
                if (EncodrulesController.CheckeObjectKKSCode(codeLst, docModel.SpecialtyCode, docModel.ProjectId))
                {
                    //保存模型编码 
                    ABDFunctions.AddECSchema(strFullName, modelcodes.ToArray(), efflists.Length, isActiveFile);
                }
                else
                {
                    return false;
                }
            }
            return true;

        }
    }
}
