namespace Quariza.Signs
{
    // Marks the plug-in keeps in a sign's ZDO, under keys of its own.
    internal static class SignMarks
    {
        // a sign holding true here never gets a light
        public const string LightOff = "quariza_light_off";

        public static bool IsLightOff(ZNetView view)
        {
            return view != null && view.IsValid() && view.GetZDO().GetBool(LightOff);
        }
    }
}
