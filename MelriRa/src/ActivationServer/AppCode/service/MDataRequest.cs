/*
 * Carries one integer, MDType, as request data and holds no logic.
 */
namespace ActivationServer.AppCode.service {
    public class MDataRequest {
        public int MDType { get; set; }
    }
}
