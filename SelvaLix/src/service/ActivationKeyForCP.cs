namespace SelvaLix.service
{
    /// <summary>
    /// ActivationKey für den ControlPanel Benutzer anzeigen
    /// </summary>
    public class ActivationKeyForCP
    {

        /// <summary>
        /// Result Code
        /// </summary>
        public int ResultCode = 3999;

        /// <summary>
        /// Activation Key
        /// </summary>
        public string ActivationKey = "";
    }

}
