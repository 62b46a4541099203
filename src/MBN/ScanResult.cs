using MbnApi;

namespace RenbeLia.MBN
{
    /// <summary>
    /// One entry of MbnManualNetwork.GetVisibleProviders: a provider, the register mode that
    /// selects it, and its technology label ("LTE", "3G" or "LTE, 3G"; empty for automatic).
    /// </summary>
    public class ScanResult
    {
        public MBN_PROVIDER provider;
        public MBN_REGISTER_MODE RegisterMode;
        public string technology;

        public ScanResult(MBN_PROVIDER provider, MBN_REGISTER_MODE RegisterMode, string technology)
        {
            this.provider = provider;
            this.RegisterMode = RegisterMode;
            this.technology = technology;
        }
    }
}
