/*
 * Exposes the user-scoped MementoData dictionary setting, reading and writing it through the base
 * indexer under the key MementoData.
 */
using System.Configuration;

namespace PtxUtils
{
    public class PtxUtilsDataSettings : DataSettings<IPtxUtilsSettings>, IPtxUtilsSettings
    {
        [UserScopedSetting]
        public SerializableStringDictionary MementoData
        {
            get { return (SerializableStringDictionary)this["MementoData"]; }
            set { this["MementoData"] = value; }
        }
    }
}
