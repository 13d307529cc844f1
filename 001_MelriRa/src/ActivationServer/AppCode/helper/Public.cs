namespace ActivationServer.helper
{
    public static class Public
    {
    }
}
