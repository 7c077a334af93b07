namespace PtxUtils
{
    /// <summary>
    /// Settings store typed to IPtxUtilsSettings; all behaviour comes from DataSettings.
    /// </summary>
    public class PtxUtilsDataSettings : DataSettings<IPtxUtilsSettings>
    {
    }
}
