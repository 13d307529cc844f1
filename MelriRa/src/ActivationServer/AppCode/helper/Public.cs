// Written for this build from its caller (AddSubscription imports it with "using static"; it uses none of its members).
namespace ActivationServer.helper
{
    public static class Public
    {
    }
}
