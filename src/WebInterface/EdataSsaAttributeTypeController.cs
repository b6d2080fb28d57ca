/*
 * Sends a batch of attribute types, each with its attribute list, to the server under a key chosen
 * from the running host engine. The shared mapper copies each input type and each of its
 * attributes into request objects. The whole list then goes to the SDK in one save call, whose
 * result is returned.
 */
using PitServer.SDK.Bean.Request.Edata;
using System.Collections.Generic;
using System.Windows;

namespace NorreNex.WebInterface
{
    class EdataSsaAttributeTypeController : ServerController
    {
        public static bool Save(IList<DSAttributeType> dSAttributeTypes)
        {
            if (ServerApiInfo == null)
            {
                return false;
            }
            try
            {
                // The engine name picks the key. Two engine names share one key and a third gets
                // another. Any other name leaves the key empty, and the save is still sent with
                // it.
                string devopsKey = "";//专业Code
                switch (SysInfo._ENGINENAME)
                {
                    case "AECOsimBuildingDesigner":
                    case "OpenBuildingsDesigner":
                        devopsKey = "ABD";
                        break;
                    case "Substation":
                        devopsKey = "OPE";
                        break;
                    default:
                        break;
                }
                List<AttributeTypeRequest> attributeTypes = new List<AttributeTypeRequest>();
                AttributeTypeRequest attributeType = null;
                List<AttributeRequest> attributeRequests = new List<AttributeRequest>();
                foreach (var dSAttributeType in dSAttributeTypes)
                {
                    // Attributes are appended to attrlist one by one after mapping. The list
                    // therefore has to exist once the request is created, since the mapper copies
                    // only same-named properties of equal type.
                    attributeType = AutoMapping<DSAttributeType, AttributeTypeRequest>(dSAttributeType);
                    foreach (var dsAttribute in dSAttributeType.Attrlist)
                    {
                        attributeType.attrlist.Add(AutoMapping<DSAttribute, AttributeRequest>(dsAttribute));
                    }
                    attributeTypes.Add(attributeType);
                }
                PitServer.SDK.Service.Edata.EdataSsaAttributeTypeService service = new PitServer.SDK.Service.Edata.EdataSsaAttributeTypeService();
                return   service.Save(devopsKey, attributeTypes);
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                // On an SDK failure the error is shown with a save-failed prefix, and the false
                // below is returned.
                DealWithException(ex, SysMsg.ATTRIBUTETYPE_SAVE_FAIL);
            }
            return false;
        }
    }
}
