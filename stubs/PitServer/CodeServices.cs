// Replacement for the document server's reference-data services (PitServer.SDK.Service.DDC
// encoding rules, PitServer.SDK.Service.Edata): identify codes, encoding rules, the KKS code
// register and the data-group attribute catalogue, kept in the store.
using System.Collections.Generic;
using System.Linq;
using PitServer.Replacement;
using PitServer.SDK.Bean.Request.DDC;
using PitServer.SDK.Bean.Request.Edata;
using PitServer.SDK.Bean.Response.DDC;
using PitServer.SDK.Exceptions;

namespace PitServer.SDK.Service.DDC
{
    /// <summary>
    /// 编码规则与 KKS 码校验
    /// </summary>
    public class EncodrulesService
    {
        /// <summary>
        /// 项目中该设施类型的编码规则；没有时为 null
        /// </summary>
        public EncodrulesBean InfoByFacilityBasicType(string facilityBasicType, string projectId)
        {
            return Store.Read(null, ctx => ctx.Data.encodeRules.FirstOrDefault(x => x.facilityBasicType == facilityBasicType && x.projectId == projectId));
        }

        /// <summary>
        /// 校验 KKS 码在项目内唯一，通过后登记
        /// </summary>
        public void CheckeObjectKKSCode(List<CodeInfoRequest> codeInfos, string projectId)
        {
            Store.Run(null, ctx =>
            {
                HashSet<string> seen = new HashSet<string>(ctx.Data.kksCodes.Where(x => x.projectId == projectId).Select(x => x.code));
                List<KksRec> added = new List<KksRec>();
                foreach (CodeInfoRequest info in codeInfos)
                {
                    foreach (string code in info.eobjectsKKSCodeList ?? new List<string>())
                    {
                        if (!seen.Add(code))
                        {
                            throw new PitServerSDKException("KKS码已存在：" + code);
                        }
                        added.Add(new KksRec { projectId = projectId, code = code, facilitiesObjectType = info.facilitiesObjectType });
                    }
                }
                ctx.Data.kksCodes.AddRange(added);
            });
        }
    }
}

namespace PitServer.SDK.Service.Edata
{
    /// <summary>
    /// 数据组属性类型目录
    /// </summary>
    public class EdataSsaAttributeTypeService
    {
        /// <summary>
        /// 按专业（devopsKey）与类型编码新增或替换
        /// </summary>
        public bool Save(string devopsKey, List<AttributeTypeRequest> attributeTypes)
        {
            Store.Run(null, ctx =>
            {
                foreach (AttributeTypeRequest type in attributeTypes)
                {
                    ctx.Data.attributeTypes.RemoveAll(x => x.devopsKey == devopsKey && x.type.attributeTypeCode == type.attributeTypeCode);
                    ctx.Data.attributeTypes.Add(new AttrTypeRec { devopsKey = devopsKey, type = type });
                }
            });
            return true;
        }
    }

    public class ReferIdentifycodeService
    {
        /// <summary>
        /// 项目中某分段（M1201、M0300、M1301、M1401）的标识码
        /// </summary>
        public IList<IdenfyTypeCodeBean> GetIdentifyCodeList(string subsegmentCode, string projectId)
        {
            return Store.Read(null, ctx => (IList<IdenfyTypeCodeBean>)ctx.Data.identifyCodes
                .Where(x => x.subsegmentCode == subsegmentCode && x.projectId == projectId).Select(x => Ctx.Copy<IdenfyTypeCodeBean>(x)).ToList());
        }
    }
}
